using System.Diagnostics.CodeAnalysis;

using CommunityToolkit.Mvvm.ComponentModel;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// Một văn bản mẫu có thể chọn: mã, tên và đoạn xem trước.
/// </summary>
public sealed partial class SampleCard : ObservableObject
{
    /// <summary>
    /// All three texts are fixed at construction; only Selected changes afterwards, so a card never
    /// needs rebuilding to show selection.
    /// </summary>
    public SampleCard(string ma, string ten, string preview)
    {
        Ma = ma;
        Ten = ten;
        Preview = preview;
    }

    public string Ma { get; }

    public string Ten { get; }

    public string Preview { get; }

    /// <summary>
    /// Nothing here clears other cards, so keeping a single selection is up to the owner.
    /// </summary>
    [ObservableProperty]
    public partial bool Selected { get; set; }
}

/// <summary>
/// Một hàng của bảng giá phương án: chi phí USD, giá bán VNĐ và hạn mức tháng.
/// </summary>
/// <param name="Ten">Tên phương án.</param>
/// <param name="Usd">Chi phí (USD).</param>
/// <param name="Vnd">Giá bán (VNĐ).</param>
/// <param name="Quota">Hạn mức trong tháng.</param>
public sealed record OfferRow(string Ten, string Usd, string Vnd, string Quota);
