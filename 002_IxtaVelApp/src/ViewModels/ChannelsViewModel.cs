/*
 * Backs the channels page: it lists channels from ChannelStore, tracks the selected one in
 * Current, copies that channel's look into bindable fields and writes them back on Save. Selecting
 * a channel sets _loading while the fields fill, rebuilds the pose rows, shows the channel's
 * voice, then makes it the active channel in the engine and in MainViewModel. The pose commands
 * change the channel's poses file or mascot and then rebuild the rows through ShowPoses. Colours
 * read from the last added picture are held in _lastColors until the next selection, and Save
 * folds them into the palette colours.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json.Nodes;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using SelviVan;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Plan;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;

namespace IxtaVel.App.ViewModels;

public sealed partial class ChannelsViewModel : ObservableObject
{
    private readonly MainViewModel _main;
    /// <summary>
    /// True only while OnCurrentChanged copies a channel into the fields; Save returns at once
    /// while it is set, so a save fired during the fill writes nothing.
    /// </summary>
    private bool _loading;
    private readonly VoiceViewModel _voice;
    /// <summary>
    /// Colours from the last AddMascotAsync; reset to null on every selection change and read by
    /// Save and TakeColors.
    /// </summary>
    private List<string>? _lastColors;
    private readonly EngineContext _engine = EngineContext.Current;
    private readonly ObservableCollection<Channel> _list = [];
    private readonly ObservableCollection<PoseRow> _poses = [];
    /// <summary>
    /// OnCurrentChanged falls back to the first entry of this list and of the body list when a
    /// stored font file matches none.
    /// </summary>
    private readonly IReadOnlyList<ChannelLook.FontChoice> _titleFonts =
        ChannelLook.Fonts.Where(f => f.Title).ToList();
    private readonly IReadOnlyList<ChannelLook.FontChoice> _bodyFonts =
        ChannelLook.Fonts.Where(f => !f.Title).ToList();

    // The selected pane: info (the channel's look) or voice (its own voice).
    public const int InfoSection = 0, VoiceSection = 1;

    public ChannelsViewModel(MainViewModel main)
    {
        _main = main;
        // Must be assigned before Reload, because Reload sets Current and OnCurrentChanged calls
        // Voice.Show.
        _voice = new VoiceViewModel(main);
        Reload();
        // Not awaited, so the constructor returns before the catalog arrives.
        Voice.LoadCatalogAsync();     // fetch the voice list while the pane is up
    }

    // The voice pane inside the same page.
    public VoiceViewModel Voice => _voice;

    [ObservableProperty] private int _section;

    public ObservableCollection<Channel> List => _list;
    public ObservableCollection<PoseRow> Poses => _poses;
    public IReadOnlyList<ChannelLook.Palette> Palettes => ChannelLook.Palettes;
    public IReadOnlyList<ChannelLook.FontChoice> TitleFonts => _titleFonts;
    public IReadOnlyList<ChannelLook.FontChoice> BodyFonts => _bodyFonts;

    // The kinds of pose a channel can wear.
    public IReadOnlyList<PoseKind> Kinds => ChannelMascot.Kinds;
    public IReadOnlyList<string> Rules => ChannelLook.DefaultRules;
    /// <summary>
    /// Recomputed by ChannelMascot.Samples on every read; SampleNames and UseSampleAsync each read
    /// it again.
    /// </summary>
    public IReadOnlyList<(string Path, string Name, string Creator)> SampleList =>
        ChannelMascot.Samples(_engine);
    // The samples' names, for the picker.
    public IReadOnlyList<string> SampleNames =>
        SampleList.Select(s => s.Name).ToList();

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasChannel))]
    private Channel? _current;
    public bool HasChannel => Current != null;

    // ---- Loading -----------------------------------------------------------

    public void Reload()
    {
        List.Clear();
        foreach (var c in ChannelStore.List(_engine)) List.Add(c);

        var want = ActiveChannel.Get(_engine);
        // Prefers the channel whose Dir matches the stored active one; with no active channel or
        // no match it takes the first, and with an empty list Current becomes null.
        Current = List.FirstOrDefault(c => c.Dir == want?.Dir) ?? List.FirstOrDefault();
    }

    [ObservableProperty] private string _newName = string.Empty;
    [ObservableProperty] private string _channelName = string.Empty;
    [ObservableProperty] private string _khanGia = string.Empty;
    [ObservableProperty] private string _giong = string.Empty;
    [ObservableProperty] private ChannelLook.Palette? _palette;
    [ObservableProperty] private ChannelLook.FontChoice? _titleFont;
    [ObservableProperty] private ChannelLook.FontChoice? _bodyFont;
    [ObservableProperty] private PoseKind? _newKind = ChannelMascot.Kinds[0];
    [ObservableProperty] private string? _picture;
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private bool _busy;
    // The chosen sample, by name.
    [ObservableProperty] private string? _sampleChoice;
    [ObservableProperty] private bool _listOpen = true;
    // Whether the customer may still create a channel.
    [ObservableProperty] private bool _canCreate = true;
    [ObservableProperty] private string? _quotaText;

    partial void OnCurrentChanged(Channel? value)
    {
        _loading = true;
        _lastColors = null;
        Poses.Clear();
        // With no channel the fields keep their old values; only the poses and _lastColors are
        // cleared.
        if (value == null) { _loading = false; return; }

        ChannelName = value.Name;
        KhanGia = PlanDoc.Str(value.Data, "khan_gia") ?? string.Empty;
        Giong = PlanDoc.Str(value.Data, "giong") ?? string.Empty;
        var ma = PlanDoc.Str(value.Data, "ma_mau");
        // A missing or unknown palette name falls back to the first palette.
        Palette = ChannelLook.Palettes.FirstOrDefault(p => p.Name == ma) ?? ChannelLook.Palettes[0];
        // Reads the font file stored under the MetaFontRoot entry; a missing entry gives an empty
        // string, which matches no font, so the first title font is used.
        TitleFont = TitleFonts.FirstOrDefault(f => f.File == (PlanDoc.Str(value.Data[RenderValues.MetaFontRoot]?[AppText.EJ()], AppText.lV()) ?? string.Empty)) ?? TitleFonts[0];
        BodyFont = BodyFonts.FirstOrDefault(f => f.File == (PlanDoc.Str(value.Data[RenderValues.MetaFontRoot]?[AppText.Ej()], AppText.lV()) ?? string.Empty)) ?? BodyFonts[0];

        ShowPoses(value);

        Voice.Show(value);
        _loading = false;

        // Runs after _loading is cleared, and on every selection, including the one Reload makes.
        ActiveChannel.Set(_engine, value);
        _main.UseChannel(value);
    }

    /// <summary>
    /// Each pose entry that is a JSON object and whose picture exists in the poses folder becomes a
    /// row; its kind shows the known kind's Ten, else the stored text, else an empty string.
    /// </summary>
    private void ShowPoses(Channel channel)
    {
        Poses.Clear();
        // Every pose on file whose picture still exists.
        foreach (var p in ChannelMascot.LoadPoses(channel).OfType<JsonObject>())
        {
            var file = PlanDoc.Str(p, AppText.EC()) ?? string.Empty;
            var img = Path.Combine(ChannelMascot.PosesDir(channel), file);
            if (!File.Exists(img)) continue;
            // The picture's hash is what RigGood checks and what EditRig later passes to the rig
            // editor.
            var sha1 = ChannelMascot.Sha1Of(img);
            var kindKey = PlanDoc.Str(p, AppText.Ie());
            var kindName = ChannelMascot.Kinds.FirstOrDefault(k => k.Key == kindKey)?.Ten
                           ?? PlanDoc.Str(p, AppText.Ec()) ?? string.Empty;
            Poses.Add(new PoseRow(img, file, kindName, sha1, ChannelMascot.RigGood(channel, sha1)));
        }
        // Preview the first pose.
        Picture = Poses.FirstOrDefault()?.File;
    }

    public void RefreshQuota()
    {
        // For non-customers CanCreate and QuotaText keep their current values, true and null
        // unless set before.
        if (!_engine.IsCustomer) return;

        var cap = LicenseSession.Current.Info?.KenhToiDa;
        var now = ChannelStore.List(_engine).Count(c => c.Name != AppText.JI());   // don't count the stage
        // A null cap means no limit. With a cap of 3 and three channels besides the stage, 3 < 3
        // fails, so CanCreate is false and QuotaText names the cap.
        CanCreate = cap == null || now < cap;
        QuotaText = CanCreate ? null : AppText.ED() + cap + AppText.Ed();
    }

    [RelayCommand]
    private void Upgrade()
    {
        _main.BuyCommand.Execute(null);
    }

    // ---- Create ------------------------------------------------------------

    // Quick-start flow: create the channel, optionally give it a voice profile,
    // seed the mascot and colours from a sample, then make it the active one.
    public async Task<Channel> QuickAsync(string name, string ma,
        CancellationToken ct, string? voice = null)
    {
        // The channel is created before the background work, so a failure or cancellation there
        // leaves it in the store without being made active.
        var channel = ChannelStore.Create(_engine, name);
        if (voice != null)
        {
            // The channel's own voice, saved before the mascot is seeded.
            var profile = new VoiceProfile();
            profile.UseTemplate(voice);
            profile.SaveTo(channel, Voice.Catalog);
        }
        // The token goes to Task.Run as well, so a cancellation before the work starts skips the
        // seeding entirely.
        await Task.Run(async () =>
        {
            await ChannelMascot.UseSampleAsync(_engine, channel, ma, ct);
            ChannelMascot.TakeSampleColors(_engine, channel, ma);
            ChannelRuntime.Ensure(_engine, channel);
        }, ct);
        ActiveChannel.Set(_engine, channel);
        _main.UseChannel(channel);
        // Reload reselects the active channel; the next line makes sure the selection ends on the
        // new one, keeping the current channel if it is not found.
        Reload();
        Current = List.FirstOrDefault(c => c.Dir == channel.Dir) ?? Current;
        RefreshQuota();
        return channel;
    }

    [RelayCommand]
    private void Create()
    {
        // Recomputed first so a stale CanCreate cannot let a channel past the cap.
        RefreshQuota();
        if (!CanCreate) { _main.Say(QuotaText ?? string.Empty, true); return; }
        try
        {
            var channel = ChannelStore.Create(_engine, NewName);
            // Added straight to the list rather than reloading; setting Current next fires
            // OnCurrentChanged, which makes it active.
            List.Add(channel);
            RefreshQuota();
            NewName = string.Empty;
            Current = channel;
            _main.Say(AppText.EE() + channel.Name + AppText.Ee(), false);
        }
        catch (Exception e) when (e is InvalidOperationException or InvalidDataException or IOException)
        {
            _main.Say(FriendlyErrors.Explain(e), true);
        }
    }

    // ---- Save: the whole look ----------------------------------------------

    [RelayCommand]
    private void Save()
    {
        var c = Current;
        // Also skips when there is no channel, which makes TakeColors a no-op in that case.
        if (c == null || _loading) return;
        try
        {
            var d = c.Data;
            // A blank name keeps the stored name.
            d["ten"] = string.IsNullOrWhiteSpace(ChannelName) ? c.Name : ChannelName.Trim();
            d["khan_gia"] = KhanGia.Trim();
            d["giong"] = Giong.Trim();
            d["ma_mau"] = Palette?.Name;

            // Built fresh on each save: palette colours first, then up to three picture colours
            // overwrite the three keys in order. With two picture colours, only the first two keys
            // change and the third keeps the palette's value.
            var colors = new JsonObject();
            if (Palette != null)
                foreach (var (k, v) in Palette.Colors) colors[k] = v;
            if (_lastColors != null && _lastColors.Count > 0)
            {
                var defaultKeys = new[] { "tri-sac-chinh", "tri-sac-phu", "tri-sac-nhat" };
                for (var i = 0; i < Math.Min(defaultKeys.Length, _lastColors.Count); i++)
                    colors[defaultKeys[i]] = _lastColors[i];
            }
            d["mau_dia_diem"] = colors;
            ChannelLook.SetFont(_engine, c, AppText.EJ(), TitleFont);
            ChannelLook.SetFont(_engine, c, AppText.Ej(), BodyFont);

            // Written to disk before the runtime is refreshed from it.
            ChannelStore.Save(c);
            ChannelRuntime.Ensure(_engine, c);
            _main.Say(AppText.EK(), false);
        }
        catch (IOException e)
        {
            _main.Say(AppText.Ek() + FriendlyErrors.Explain(e), true);
        }
    }

    // ---- Wardrobe ----------------------------------------------------------

    [RelayCommand]
    private async Task AddMascotAsync()
    {
        var c = Current;
        if (c == null) return;

        var pick = new OpenFileDialog
        {
            Title = AppText.lv(),
            Filter = AppText.lW(),
        };
        // Cancelling the dialog returns before Busy is set.
        if (pick.ShowDialog() != true) return;

        Busy = true;
        Status = AppText.lw();
        try
        {
            var kind = NewKind?.Key ?? AppText.Ej();

            // Task.Run unwraps the async lambda, so this awaits the finished add and yields its
            // result.
            var added = await Task.Run(() =>
                ChannelMascot.AddAsync(_engine, c, pick.FileName, kind, null, _main.AppClosing));
            // Kept only in memory for Save and TakeColors. These colours are cleared whenever
            // another channel is selected.
            _lastColors = added.Colors.ToList();

            ShowPoses(c);
            // Overrides the first-pose preview that ShowPoses just set with the new picture.
            Picture = added.File;
            Status = added.RigGood ? AppText.lx() : AppText.lX();

            // A picture without a usable rig opens in the rig editor.
            if (!added.RigGood)
                _main.OpenRigEditor(c, added.File, added.Sha1, added.Src);
        }
        catch (Exception e) when (e is InvalidOperationException or IOException or InvalidDataException)
        {
            Status = FriendlyErrors.Explain(e);
        }
        finally
        {
            // Cleared on every exit, including exceptions that are not caught.
            Busy = false;
        }
    }

    [RelayCommand]
    private void EditRig(PoseRow? row)
    {
        var c = Current;
        if (c == null) return;
        // With no row given, the first pose is edited; with no poses nothing opens.
        var p = row ?? Poses.FirstOrDefault();
        if (p == null) return;
        _main.OpenRigEditor(c, p.File, p.Sha1, AppText.EL() + p.Name);
    }

    [RelayCommand]
    private void RemovePose(PoseRow? row)
    {
        var c = Current;
        if (c == null || row == null) return;

        var poses = ChannelMascot.LoadPoses(c);
        // Matches the stored file field against row.Name and removes only the first match.
        var gone = poses.OfType<JsonObject>()
            .FirstOrDefault(p => PlanDoc.Str(p, AppText.EC()) == row.Name);
        if (gone != null) poses.Remove(gone);
        // The file is rewritten even when no entry matched.
        SafeFile.WriteAtomic(ChannelMascot.PosesFile(c),
            PlanJson.Write(poses, pretty: true));
        ShowPoses(c);              // rebuild the list and the mascot preview
    }

    // Seeds the channel's mascot from the chosen sample.
    [RelayCommand]
    private async Task UseSampleAsync()
    {
        var c = Current;
        if (c == null) return;
        if (SampleChoice == null) { Status = AppText.lY(); return; }
        // With no match the default tuple comes back, whose Path is null, which the next check
        // catches.
        var pick = SampleList.FirstOrDefault(x => x.Name == SampleChoice);
        if (pick.Path == null) { Status = AppText.ly(); return; }
        Busy = true;
        Status = AppText.lZ();
        try
        {
            // Copied to a local before the lambda captures it.
            var path = pick.Path;
            await Task.Run(() => ChannelMascot.UseSampleAsync(_engine, c, path, _main.AppClosing));
            ShowPoses(c);
            Status = AppText.lz() + pick.Name + AppText.MA();
        }
        catch (Exception e) when (e is InvalidOperationException or IOException)
        {
            Status = FriendlyErrors.Explain(e);
        }
        finally
        {
            Busy = false;
        }
    }

    // Save the look with the colours read from the last added picture.
    [RelayCommand]
    private void TakeColors()
    {
        // Without picture colours there is nothing to add, so it reports an error instead of
        // saving.
        if (_lastColors == null || _lastColors.Count == 0) { _main.Say(AppText.El(), true); return; }
        Save();
    }

    [RelayCommand]
    private void ToggleList() => ListOpen = !ListOpen;
}
