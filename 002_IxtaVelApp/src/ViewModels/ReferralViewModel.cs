using System.Text.Json.Nodes;
using System.Windows;
using IxtaVel.App.Resources;
using SelviVan.Hub;
using SelviVan.Plan;
using SelviVan.Processes;
using IxtaVel.App.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// The CTV referral panel: a user who is not a CTV sees what the referral programme is;
/// a CTV gets the link and the tally.
/// </summary>
public sealed partial class ReferralViewModel : ObservableObject
{
    /// <summary>
    /// Starts as not-CTV so the programme explanation shows until the referral data says otherwise.
    /// </summary>
    [ObservableProperty] private bool isCtv;
    /// <summary>
    /// Kept as the exact inverse of IsCtv so each view part can bind a plain bool without a
    /// converter.
    /// </summary>
    [ObservableProperty] private bool notCtv = true;
    [ObservableProperty] private string link = AppText.DK();
    [ObservableProperty] private string khach = AppText.DK();
    [ObservableProperty] private string choDuyet = AppText.DK();
    [ObservableProperty] private string daDuyet = AppText.DK();
    [ObservableProperty] private string paid = AppText.DK();
    [ObservableProperty] private double phanTram;
    [ObservableProperty] private string phanTramText = AppText.DK();
    [ObservableProperty] private string status = AppText.DK();
    private string entryUrl = AppText.DK();

    /// <summary>Fetches the referral data - whether running as CTV, the link and the tally.</summary>
    [RelayCommand]
    public async Task LoadAsync()
    {
        LicenseSession session = LicenseSession.Current;
        // With no licence info there is nothing to ask the hub about, so only a status is shown.
        if (session.Info is null)
        {
            Status = AppText.NV();
            return;
        }
        Status = AppText.Nv();
        try
        {
            JsonObject j = await session.Client.ReferralAsync(CancellationToken.None);
            // A missing flag counts as not a CTV.
            IsCtv = j[AppText.NW()]?.GetValue<bool>() ?? false;
            NotCtv = !IsCtv;
            // The portal address falls back from the reply to the licence's CtvUrl, then to the
            // empty default.
            entryUrl = PlanDoc.Str(j, AppText.Nw()) ?? session.Info.CtvUrl ?? AppText.DK();
            Status = AppText.DK();
            if (IsCtv)
            {
                Link = PlanDoc.Str(j, AppText.Dj()) ?? AppText.DK();
                Khach = $"{j[AppText.NX()]}{AppText.Nx()}{j[AppText.NY()]}{AppText.Ny()}";
                ChoDuyet = Tally(j, AppText.NZ());
                DaDuyet = Tally(j, AppText.Nz());
                Paid = Tally(j, AppText.nA());
                double limit = j[AppText.na()]?.GetValue<double>() ?? 0;
                double paid = j[AppText.nB()]?.GetValue<double>() ?? 0;
                // The bar is capped at full, and a zero or missing limit shows an empty bar rather
                // than dividing by zero. For example, 150 paid of a 100 limit fills to 1.
                PhanTram = limit > 0 ? Math.Min(1, paid / limit) : 0;
                // Up to nine decimals are kept so that a small fraction of the limit still shows
                // as above zero.
                PhanTramText = limit > 0 ? $"{AppText.nb()}{paid / limit:0.#########}{AppText.nc()}" : AppText.DK();
            }
        }
        catch (HubException e)
        {
            // Only hub failures are caught; any other exception passes up to the command.
            Status = FriendlyErrors.Explain(e);
        }
    }

    /// <summary>An amount the way the UI shows money, with dots between the thousands.</summary>
    private static string Tally(JsonObject json, string key) =>
        $"{json[key]?.GetValue<long>() ?? 0:N0}{AppText.jH()}".Replace(',', '.');

    /// <summary>Copies the link - for putting in videos and posts.</summary>
    [RelayCommand]
    private void CopyLink()
    {
        // An empty link is not put on the clipboard, but the status is still set.
        if (Link.Length > 0)
        {
            Clipboard.SetText(Link);
        }
        Status = AppText.jh();
    }

    /// <summary>Opens the CTV portal - chờ duyệt, đã duyệt, đã trả.</summary>
    [RelayCommand]
    private void OpenPortal()
    {
        if (entryUrl.Length > 0)
        {
            WebLink.Open(entryUrl);
        }
    }
}
