/*
 * Backs a voice settings page for one channel at a time. Show copies the channel's VoiceProfile
 * into observable properties, voice cards and knob items, and _populating keeps that copy from
 * marking the page dirty. Edits to knobs, template choice, DungKhuMui and the own prompt go into
 * the working profile or page properties and set Dirty; Save writes them back to the channel.
 * Learning and trial readings each write input files into a VoiceSteps folder, run one Claude job
 * through the shared RunAsync wrapper, read the result files and then clean the folder. A learned
 * result waits in _pending until UseLearned applies and saves it, or DropLearned discards it.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Threading;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Store;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// Page Giọng nói — the voice profile of a channel: model, knobs, own prompt, learned voice
/// and a trial reading, with Claude behind learning and writing.
/// </summary>
public sealed partial class VoiceViewModel : ObservableObject
{
    /// <summary>
    /// Owner page model, which supplies the Claude session, the closing token, the Say messages,
    /// the tab index and the Start page that is recomputed after changes.
    /// </summary>
    private readonly MainViewModel _main;
    /// <summary>
    /// EngineContext.Current is read once, when the view model is built, and every later catalog
    /// load uses that instance.
    /// </summary>
    private readonly EngineContext _ctx = EngineContext.Current;

    public VoiceViewModel(MainViewModel main) => _main = main;

    public MainViewModel Main => _main;

    /// <summary>Channel on show.</summary>
    private Channel? _channel;

    /// <summary>Suppresses dirty tracking while a channel is being populated.</summary>
    private bool _populating;

    /// <summary>
    /// Working copy of the channel's profile. Edits collect here and reach the channel only through
    /// Save, and each Show replaces it with a fresh copy from the channel.
    /// </summary>
    private VoiceProfile _profile = new();

    [ObservableProperty] private VoiceCatalog? _catalog;

    /// <summary>Note shown beside the catalog: a fetch failure or a missing saved copy.</summary>
    [ObservableProperty]
    private string? _catalogNote;
    /// <summary>
    /// Stays set for the whole of LoadCatalogAsync, failures included, so EnsureCatalog does not
    /// start a second load while one is running.
    /// </summary>
    private bool _catalogLoading;

    public ObservableCollection<VoiceCard> Cards { get; } = [];
    public ObservableCollection<KnobItem> Knobs { get; } = [];

    /// <summary>The voice model behind the standard knobs; <c>null</c> when no catalog.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TemplateName))]
    private VoiceCard? _selected;

    [ObservableProperty] private bool _dirty;
    [ObservableProperty]
    private string _status = "";

    [ObservableProperty] private bool _dungKhuMui = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasOwnPrompt))]
    private string _ownPrompt = "";

    [ObservableProperty] private bool _ownOpen;

    // --- Học giọng -------------------------------------------------------

    [ObservableProperty]
    private string _learnPaste = "";
    public ObservableCollection<LearnFile> LearnFiles { get; } = [];

    /// <summary>Description of the learned voice; shown until Use or Drop.</summary>
    [ObservableProperty]
    private string? _learnedText;

    /// <summary>Values the learned voice asks for, shown under the description.</summary>
    [ObservableProperty] private string? _learnedKnobs;

    /// <summary>
    /// Learned result awaiting Use: the learned profile plus the template code the learn step asked
    /// for. It is set only by LearnAsync and cleared by UseLearned and DropLearned.
    /// </summary>
    private (LearnedVoice Profile, string GoiLai)? _pending;

    /// <summary>Voice saved on the channel, described on page open.</summary>
    [ObservableProperty]
    private string? _savedLearned;

    // --- Thử giọng -------------------------------------------------------

    [ObservableProperty]
    private string _tryTopic = "";

    /// <summary>The reading written for the topic.</summary>
    [ObservableProperty]
    private string? _tryText;

    // --- the shared Claude session ---------------------------------------

    [ObservableProperty] private bool _claudeRunning;
    [ObservableProperty]
    private string? _claudeText;

    /// <summary>
    /// Claude answered but is not signed in — so login, not re-checking,
    /// is the fix to offer.
    /// </summary>
    [ObservableProperty] private bool _claudeNotSignedIn;

    /// <summary>True when a catalog is loaded.</summary>
    public bool HasCatalog => Catalog is not null;
    /// <summary>
    /// HasCatalog is computed, so its change notice has to be raised by hand from the generated
    /// hook.
    /// </summary>
    partial void OnCatalogChanged(VoiceCatalog? value) => OnPropertyChanged(nameof(HasCatalog));

    /// <summary>True when a personal prompt replaces the generated one.</summary>
    public bool HasOwnPrompt => !string.IsNullOrWhiteSpace(OwnPrompt);
    partial void OnDungKhuMuiChanged(bool value)
    {
        // Show sets this property from the profile while _populating is true, so opening a channel
        // leaves Dirty false.
        if (!_populating) Dirty = true;
    }
    partial void OnOwnPromptChanged(string value)
    {
        if (!_populating) Dirty = true;
    }

    /// <summary>A freshly learned voice waits for Use or Drop.</summary>
    public bool HasLearned => LearnedText is not null;
    /// <summary>
    /// HasSavedLearned is computed and is notified by hand whenever SavedLearned changes.
    /// </summary>
    partial void OnSavedLearnedChanged(string? value) => OnPropertyChanged(nameof(HasSavedLearned));

    /// <summary>True when a saved learned voice exists.</summary>
    public bool HasSavedLearned => SavedLearned is not null;
    partial void OnLearnedTextChanged(string? value) => OnPropertyChanged(nameof(HasLearned));

    /// <summary>True when a reading has been written.</summary>
    public bool HasTry => TryText is not null;
    /// <summary>
    /// Both the HasTry flag and the button caption depend on TryText, so each raises its own
    /// notice.
    /// </summary>
    partial void OnTryTextChanged(string? value)
    {
        OnPropertyChanged(nameof(HasTry));
        OnPropertyChanged(nameof(TryButton));
    }

    /// <summary>The line shown under the template's knobs.</summary>
    public string TemplateName => Selected?.Name ?? AppText.VaiMacDinh();

    /// <summary>Play turns into Play again once a reading exists.</summary>
    public string TryButton => HasTry ? AppText.NgheLai() : AppText.Nghe();

    /// <summary>Loads the catalog unless it is loaded or loading.</summary>
    public void EnsureCatalog()
    {
        // The task is discarded and LoadCatalogAsync reports its own expected errors. While
        // Catalog stays null, a later call starts another load.
        if (Catalog is null && !_catalogLoading) _ = LoadCatalogAsync();
    }
    // --- core ------------------------------------------------------------

    /// <summary>Loads the voice catalog — fetched, or the saved copy for a customer without a licence session.</summary>
    public async Task LoadCatalogAsync()
    {
        _catalogLoading = true;
        try
        {
            // A customer with no licence info gets only the locally cached catalog, plus a note
            // when no copy is stored. Everyone else fetches through GetAsync, which returns the
            // catalog and its note together and receives the app-closing token.
            if (_ctx.IsCustomer && LicenseSession.Current.Info is null)
                (Catalog, CatalogNote) = (VoiceCatalogStore.Cached(_ctx),
                    VoiceCatalogStore.Cached(_ctx) is null ? AppText.ChuaCoDanhMucLuu() : null);
            else
                (Catalog, CatalogNote) = await VoiceCatalogStore.GetAsync(_ctx, _main.AppClosing);
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            // Only I/O and invalid-operation errors become a note, and Catalog keeps whatever
            // value it already had.
            CatalogNote = FriendlyErrors.Explain(ex);
        }
        finally
        {
            _catalogLoading = false;
        }

        // Show rebuilds the page from the channel, so cards and knobs match the new catalog; it
        // also reloads the working profile from the channel.
        Show(_channel); // reselects the voice once the catalog arrives
        // The Start recompute is queued on the UI dispatcher; with no current Application the
        // null-conditional skips it.
        _ = System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => _main.Start.Recompute());
    }

    /// <summary>Names the voice a channel uses: its own prompt, or the model's name.</summary>
    public string TemplateOf(Channel c)
    {
        VoiceProfile profile = VoiceProfile.Of(c);
        // A personal prompt outranks any template name.
        if (profile.PromptRieng is not null) return AppText.VaRiengCuaBan();
        // The loaded catalog is tried first, then the cached one. When neither knows the code, the
        // raw Mau code itself is returned.
        return (Catalog ?? VoiceCatalogStore.Cached(_ctx))?.Template(profile.Mau)?.Ten
               ?? profile.Mau;
    }

    /// <summary>Opens the page on a channel.</summary>
    public void Show(Channel? c)
    {
        _channel = c;
        // Stays true until the end of Show so that the assignments below do not set Dirty and
        // KnobChanged ignores knob callbacks.
        _populating = true;
        _profile = VoiceProfile.Of(c);

        Cards.Clear();
        if (Catalog is not null)
            foreach (VoiceTemplate v in Catalog.Templates)
                Cards.Add(new VoiceCard(v));
        // Picks the card whose code matches the profile's model and falls back to the first card.
        // With no catalog Cards is empty and Selected becomes null.
        Selected = Cards.FirstOrDefault(card => card.Code == _profile.Mau) ?? Cards.FirstOrDefault();
        // Each card keeps its own Selected flag, and only the chosen card, compared by reference,
        // is marked.
        foreach (VoiceCard card in Cards) card.Selected = ReferenceEquals(card, Selected);
        BuildKnobs();

        DungKhuMui = _profile.DungKhuMui;
        OwnPrompt = _profile.PromptRieng ?? "";
        // The own-prompt section opens only when the profile holds a non-blank prompt.
        OwnOpen = HasOwnPrompt;

        LearnedVoice? learned = _profile.HocGiong;
        // The saved learned voice is shown as its date and description. Any unapplied learn result
        // and any previous reading are cleared below.
        SavedLearned = learned is null ? null : $"{AppText.GiongDaHocNgay()}{learned.Ngay} — {learned.MoTaGiong}";
        LearnedText = null;
        LearnedKnobs = null;
        TryText = null;

        // Clears a dirty flag left over from the previous channel.
        Dirty = false;
        Status = "";
        _populating = false;
    }

    private void BuildKnobs()
    {
        Knobs.Clear();
        if (Catalog is null) return;
        // Each knob shows its value from the profile's Effective map for this catalog, or an empty
        // string when the key is absent. Differs marks the knobs that the profile overrides in
        // ThamSo.
        Dictionary<string, string> effective = _profile.Effective(Catalog);
        foreach (VoiceKnob knob in Catalog.Knobs)
            Knobs.Add(new KnobItem(knob,
                effective.GetValueOrDefault(knob.Key, ""), KnobChanged)
            {
                Differs = _profile.ThamSo.ContainsKey(knob.Key),
            });
    }

    /// <summary>A knob changed: record the value as an override on the profile.</summary>
    private void KnobChanged(KnobItem item)
    {
        // Ignored while Show is populating and when there is no catalog. After Set, Differs is
        // read again from ThamSo rather than assumed.
        if (Catalog is null || _populating) return;
        _profile.Set(Catalog, item.Knob.Key, item.Value);
        item.Differs = _profile.ThamSo.ContainsKey(item.Knob.Key);
        Dirty = true;
    }

    [RelayCommand]
    private void PickTemplate(VoiceCard? card)
    {
        if (card is null) return;
        // Updates the card flags and the profile's model, then rebuilds the knobs so they show the
        // new template's effective values.
        foreach (VoiceCard c in Cards) c.Selected = ReferenceEquals(c, card);
        Selected = card;
        _profile.UseTemplate(card.Code);
        BuildKnobs();
        Dirty = true;
        Status = AppText.DaDoiSang() + card.Name + AppText.VaChuan();
    }

    [RelayCommand]
    private void ResetKnobs()
    {
        // Clearing ThamSo removes every knob override. The template choice, the prompt and the
        // learned voice stay as they are.
        _profile.ThamSo.Clear();
        BuildKnobs();
        Dirty = true;
        Status = AppText.DaVeGiaTriMacDinhConSua();
    }

    [RelayCommand]
    private void Save()
    {
        Channel? c = _channel;
        // Without a channel there is nothing to save to, and nothing happens.
        if (c is null) return;
        try
        {
            // The two page-level values are copied into the profile only at save time. A blank own
            // prompt is stored as null.
            _profile.DungKhuMui = DungKhuMui;
            _profile.PromptRieng = HasOwnPrompt ? OwnPrompt.Trim() : null;
            _profile.SaveTo(c, Catalog);
            Dirty = false;
            Status = AppText.DaLuuGiongNay();
            _main.Say(Status);
            _main.Start.Recompute();
        }
        catch (IOException ex)
        {
            Status = AppText.KhongLuuDuoc() + FriendlyErrors.Explain(ex);
        }
    }

    [RelayCommand]
    private void ImportOwnPrompt()
    {
        var dlg = new OpenFileDialog { Title = AppText.ChonFilePromptTBatDau(), Filter = AppText.FileVanBan() };
        if (dlg.ShowDialog() != true) return;
        try
        {
            // ReadScriptFile's I/O and invalid-data errors go to Status. Setting OwnPrompt marks
            // the page dirty, but nothing is saved until Save.
            OwnPrompt = EpisodeSteps.ReadScriptFile(dlg.FileName).Trim();
            OwnOpen = true;
            Status = AppText.DaNapDeVaCuaBanBamLuu();
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException)
        {
            Status = FriendlyErrors.Explain(ex);
        }
    }

    [RelayCommand]
    private void ClearOwnPrompt() => OwnPrompt = "";

    // --- Học giọng --------------------------------------------------------

    [RelayCommand]
    private void AddLearnFile()
    {
        var dlg = new OpenFileDialog { Title = AppText.ChonFileNoiCuaGiong(), Filter = AppText.FileVanBanHocGiong(), Multiselect = true };
        if (dlg.ShowDialog() != true) return;
        foreach (string path in dlg.FileNames)
            if (LearnFiles.Count + (string.IsNullOrWhiteSpace(LearnPaste) ? 0 : 1) < 3
                && LearnFiles.All(f => f.File != path))
                LearnFiles.Add(new LearnFile(path, Path.GetFileName(path)));
        Status = LearnFiles.Count >= 3
            ? AppText.DuToiDaChon()
            : "";
    }

    [RelayCommand]
    private void ClearLearnFiles() => LearnFiles.Clear();

    private async Task<bool> EnsureClaudeAsync()
    {
        (string state, string message) = await ClaudeDesk.StatusAsync();
        // A ready state tells the main model. Otherwise the not-signed-in case clears Status so
        // the login offer stands alone, and any other state shows its message with a hint.
        if (state == AppText.SanSang())
        {
            _main.ClaudeBecameReady();
            return true;
        }
        ClaudeNotSignedIn = message == AppText.ClaudeVaChuaDangNhap();
        Status = ClaudeNotSignedIn ? "" : message + AppText.ClaudeToiGoiYDangNhapNgay();
        return false;
    }

    /// <summary>Claude became ready elsewhere: drop the not-ready state and its message.</summary>
    public void ClaudeReadyNow()
    {
        ClaudeNotSignedIn = false;
        // Only a Status that starts with the Claude prefix is cleared, so other messages stay.
        if (Status.StartsWith(AppText.ClaudeStatusPrefix(), StringComparison.Ordinal))
            Status = "";
    }

    [RelayCommand]
    private async Task LoginClaudeAsync()
    {
        await _main.Claude.LoginAsync();
    }

    [RelayCommand]
    private void Cancel() => _main.Claude.StopCommand.Execute(null);

    /// <summary>
    /// Runs Claude Learn on the pasted text and the saved files. Nothing is applied —
    /// the result waits for Use.
    /// </summary>
    [RelayCommand]
    private async Task LearnAsync()
    {
        Channel? c = _channel;
        // Needs a catalog as well as a channel, because knob labels and template names are read
        // from it afterwards.
        if (c is null || Catalog is null) return;

        var texts = new List<string>();
        if (!string.IsNullOrWhiteSpace(LearnPaste)) texts.Add(LearnPaste.Trim());
        try
        {
            // Files are read in full when learning starts, and one failed read aborts the whole
            // learn.
            foreach (LearnFile f in LearnFiles)
                texts.Add(EpisodeSteps.ReadScriptFile(f.File).Trim());
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException)
        {
            Status = FriendlyErrors.Explain(ex);
            return;
        }
        // Empty texts are dropped and at most three are kept, with the paste first. Paste plus two
        // files keeps all three.
        texts = texts.Where(t => t.Length > 0).Take(3).ToList();
        if (texts.Count == 0)
        {
            Status = AppText.NenCoNoiTuMotDoiLai();
            return;
        }

        // Claude readiness is checked before any step folder is touched.
        if (!await EnsureClaudeAsync()) return;
        // Reset prepares the learn step. Each text is then written as a numbered case file
        // starting at 1, in UTF-8 without a byte-order mark.
        VoiceSteps.Reset(c, AppText.HocGiong());
        Directory.CreateDirectory(VoiceSteps.InputDir(c));
        for (int i = 0; i < texts.Count; i++)
            File.WriteAllText(Path.Combine(VoiceSteps.InputDir(c), $"{AppText.CaseFilePrefix()}{i + 1}{AppText.CaseFileSuffix()}"), texts[i], new UTF8Encoding(false));

        try
        {
            ClaudeEnd end = await RunAsync(c, AppText.HocGiong(), AppText.HocGiongViec());
            // A stop, a timeout or any other ending returns quietly, and the finally block still
            // cleans the folder.
            if (end != ClaudeEnd.Xong) return;

            (LearnedVoice profile, string goiLai) = VoiceSteps.ReadLearned(c);
            _pending = (profile, goiLai);

            LearnedText = profile.MoTaGiong;
            // Lists only the knobs the learned profile sets, in catalog order, as the knob label
            // and its value label joined by two spaces. The template name is appended only when
            // goiLai matches a catalog template.
            string values = string.Join("  ",
                Catalog.Knobs.Where(k => profile.ThamSo.ContainsKey(k.Key))
                    .Select(k => $"{k.Nhan}: {k.LabelOf(profile.ThamSo[k.Key])}"));
            VoiceTemplate? tpl = Catalog.Templates.FirstOrDefault(v => v.Ma == goiLai);
            LearnedKnobs = values + (tpl is null ? "" : $" · {AppText.MauPrefix()}{tpl.Ten}");
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException)
        {
            Status = AppText.KhongDocDuocKetQuaCuaBuoc() + FriendlyErrors.Explain(ex);
        }
        finally
        {
            // Runs on every exit once the files are written, including the early return.
            VoiceSteps.Clean(c);
        }
    }

    [RelayCommand]
    private void UseLearned()
    {
        // Requires a pending result, a catalog and a channel.
        if (_pending is not { } pending || Catalog is null || _channel is null) return;
        (LearnedVoice profile, string goiLai) = pending;

        // UseLearned rewrites the working profile from the learned result. Selected then follows
        // the profile's model code, keeping the previous card when no card has that code.
        _profile.UseLearned(Catalog, profile, goiLai);
        Selected = Cards.FirstOrDefault(c => c.Code == _profile.Mau) ?? Selected;
        foreach (VoiceCard card in Cards) card.Selected = ReferenceEquals(card, Selected);
        BuildKnobs();
        LearnedText = null;
        LearnedKnobs = null;
        _pending = null;

        // Save writes the whole working profile, so any other unsaved edits on the page are saved
        // together with the learned voice.
        Save();
        SavedLearned = $"{AppText.GiongDaHocNgay()}{profile.Ngay} — {profile.MoTaGiong}";
        // The message is replaced only after a successful save, so a save error stays visible.
        if (Status == AppText.DaLuuGiongNay()) Status = AppText.DaDungGiongVuaHocLuu();
    }

    [RelayCommand]
    private void DropLearned()
    {
        LearnedText = null;
        LearnedKnobs = null;
        _pending = null;
        Status = AppText.DaBoGiongVuaHoc();
    }

    [RelayCommand]
    private void ForgetLearned()
    {
        // Only the working profile changes; the channel keeps its learned voice until Save.
        _profile.HocGiong = null;
        SavedLearned = null;
        Dirty = true;
        Status = AppText.DaQuenGiongHocKhiBam();
    }

    // --- Thử giọng ---------------------------------------------------

    /// <summary>
    /// Has Claude write a reading on the topic in the saved voice.
    /// </summary>
    [RelayCommand]
    private async Task TryWriteAsync()
    {
        Channel? c = _channel;
        if (c is null) return;
        if (string.IsNullOrWhiteSpace(TryTopic))
        {
            Status = AppText.BanGoMotChuDeDe();
            return;
        }
        // If this save fails, Dirty stays set and the trial goes on with the voice last saved on
        // the channel.
        if (Dirty) Save(); // the reading uses the saved voice

        if (!await EnsureClaudeAsync()) return;
        VoiceSteps.Reset(c, AppText.ThuGiong());
        // The topic is written in UTF-8 without a byte-order mark, for the step to read.
        File.WriteAllText(VoiceSteps.TopicFile(c), TryTopic.Trim(), new UTF8Encoding(false));

        try
        {
            if (await RunAsync(c, AppText.ThuGiong(), AppText.HayVietVanBan()) != ClaudeEnd.Xong) return;
            // Read only when the job finished. An I/O failure shows in Status and leaves TryText
            // unchanged.
            TryText = File.ReadAllText(VoiceSteps.Output(c, AppText.ThuGiong())).Trim();
        }
        catch (IOException ex) { Status = FriendlyErrors.Explain(ex); }
        finally
        {
            VoiceSteps.Clean(c);
        }
    }

    public void SuggestTopic(string topic)
    {
        // A suggestion fills the topic only when none has been typed, so typed text is never
        // replaced.
        if (string.IsNullOrWhiteSpace(TryTopic) && !string.IsNullOrWhiteSpace(topic))
            TryTopic = topic.Trim();
    }

    // --- the shared session ---------------------------------------------

    private async Task<ClaudeEnd> RunAsync(Channel c, string step, string noi)
    {
        // These two properties drive the shared session display. ClaudeRunning is reset in finally
        // even when the job throws.
        ClaudeRunning = true;
        ClaudeText = noi + AppText.DangChay();
        try
        {
            // The job runs in the channel folder with a 30-minute limit. Done lets the session
            // check completion through VoiceSteps.Done for this step, and OriginTab records the
            // tab that started it.
            ClaudeEnd end = await _main.Claude.RunAsync(new ClaudeJob(
                c.Dir,
                step,
                AppText.ChayLenhClaude() + step + AppText.TrongThuMuc() + c.Dir,
                Done: () => VoiceSteps.Done(c, step),
                Timeout: TimeSpan.FromMinutes(30),
                OriginTab: _main.TabIndex));
            // Stopped and timed-out runs both invite a retry, and any unlisted ending reports that
            // there is no result.
            ClaudeText = noi + end switch
            {
                ClaudeEnd.Xong => AppText.Xong(),
                ClaudeEnd.Dung => AppText.DaDung() + noi + AppText.BamLaiNeuMuonLam(),
                ClaudeEnd.HetGio => AppText.HetGio() + noi + AppText.BamLaiNeuMuonLam(),
                _ => AppText.ChuaCoKetQua(),
            };
            return end;
        }
        finally
        {
            ClaudeRunning = false;
        }
    }
}
