/*
 * Handles the start step's commands: sign-in and payment waiting, routing hub errors to the right
 * tab, picking a sample, making or reusing an episode folder, taking in a script, and playing back
 * voices. Pasted script text goes through UsePasted, then EpisodeFor, then SaveScriptText. On a
 * trial plan, a script that needs cutting is held in activeScript, channelHint and readAfterCut
 * while the cut prompt is open; otherwise it is written to disk. Flags such as HasVoice, HasScript
 * and HasOutline come from checking files under main.Steps.CurrentRoot. Voice playback shares
 * mediaPlayer, playerTimer and playingRow across PlayVoice, UpdatePlayer and StopVoice.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using System.Windows;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using IxtaVel.App.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Plan;
using SelviVan.Processes;
using SelviVan.Store;
using Microsoft.Win32;
using RenderStatus = SelviVan.Render.RenderJobStatus;

namespace IxtaVel.App.ViewModels;

/// <summary>
/// Bước 1: đăng ký + lấy script. Gói thử giới hạn phút trên mỗi script
/// (máy báo rõ phần bị cắt trước khi ghi).
/// </summary>
public sealed partial class StartViewModel : ObservableObject
{
    /// <summary>Hiện thông báo; đang chạy việc thì dùng luôn làm tiêu đề việc.</summary>
    private void ShowMessage(string text, bool error = false)
    {
        // Empty text clears the message to null instead of showing an empty banner.
        Message = text.Length == 0 ? null : text;
        MessageError = error;
        // While a job runs, a non-error message also becomes the work title, with trailing
        // ellipses and periods trimmed: "Saving…" becomes "Saving".
        if (Busy && !error && text.Length > 0)
        {
            main.Steps.Work.Title = text.TrimEnd('…', '.');
        }
    }

    /// <summary>
    /// Logger is optional; with none attached the line is dropped.
    /// </summary>
    private void WriteLog(string line) => main.Steps.Logger?.Invoke(line);

    private static void OpenWeb(string url) => WebLink.Open(url);

    /// <summary>Bỏ qua đăng ký cho lần mở này.</summary>
    [RelayCommand]
    private void SkipLogin()
    {
        // Skips sign-in for this session only; Recompute then refreshes the visible step.
        Started = true;
        Recompute();
    }

    /// <summary>Tạo tập mới.</summary>
    public void GoNewEpisode()
    {
        Started = true;
        // Clearing Episode before Recompute starts from no episode rather than the last one.
        main.Steps.Episode = null;
        Recompute();
    }

    /// <summary>Mở trang cài Claude Code.</summary>
    [RelayCommand]
    private static void OpenClaudeInstall() => OpenWeb(AppText.ClaudeInstallUrl());

    [RelayCommand]
    private static void OpenGuide() =>
        WebWindow.ShowHelp(Application.Current.MainWindow, AppText.GuideUrl());

    /// <summary>Mở lại trang đăng nhập đang chờ.</summary>
    [RelayCommand]
    private void ReopenPage()
    {
        // signInUrl is empty when no sign-in is pending, so nothing opens.
        if (signInUrl.Length > 0) OpenWeb(signInUrl);
    }

    /// <summary>Huỷ lần đăng nhập đang chờ.</summary>
    [RelayCommand]
    private void CancelSignIn()
    {
        // Cancels the pending wait, then resets the code and waiting flag so the view leaves its
        // waiting state.
        signInCancel?.Cancel();
        LoginCode = AppText.Blank();
        LoginWaiting = false;
    }

    /// <summary>
    /// Returns the LoginLinkAsync task so the async command can track it while it runs.
    /// </summary>
    [RelayCommand]
    private Task Trial() => LoginLinkAsync();

    /// <summary>Mở trang mua gói rồi chờ hãng ghi nhận thanh toán.</summary>
    [RelayCommand]
    private void Buy()
    {
        // Uses the buy link from the current license info when present, else the configured buy
        // page.
        OpenWeb(LicenseSession.Current.Info?.MuaUrl ?? HubConfig.BuyPage);
        AwaitPayment();
    }

    /// <summary>
    /// Chờ hãng ghi nhận thanh toán ở nền; lần chờ mới huỷ lần chờ trước.
    /// </summary>
    private void AwaitPayment()
    {
        // Cancelling first means only the newest watcher keeps a live token.
        licenseCancellation?.Cancel();
        licenseCancellation = new CancellationTokenSource();
        var token = licenseCancellation.Token;
        roadBuilt = Step != StartStep.Goi;
        // License summary taken before paying, handed to WatchTrialAsync as its starting point.
        var initialInfo = LicenseSummary(LicenseSession.Current.Info);
        // The result is discarded; the token also goes to Task.Run, so a cancel before the task
        // starts skips the watcher entirely.
        _ = Task.Run(() => WatchTrialAsync(initialInfo, token), token)
            .ContinueWith(static _ => { }, TaskScheduler.Default);
    }

    /// <summary>
    /// Joins plan code, expiry date, VeThang and the next plan's code with a separator; null info
    /// or fields give empty parts, so two summaries match only when all four parts match.
    /// </summary>
    private static string LicenseSummary(LicenseInfo? i) =>
        $"{i?.GoiMa}{AppText.SummarySeparator()}{i?.HetHan?.ToString(AppText.DateFormat())}{AppText.SummarySeparator()}{i?.VeThang}" +
        $"{AppText.SummarySeparator()}{i?.GoiKeTiep?.GoiMa}";

    /// <summary>Dừng chờ thanh toán.</summary>
    private void CancelPurchase() => licenseCancellation?.Cancel();

    /// <summary>Ghi thông báo lỗi từ hãng, chuyển sang tab cần thiết và cập nhật hiển thị.</summary>
    public void ShowAction(HubException ex)
    {
        // The renewal time from ChuKyDen, when given, is appended in local time.
        var msg = FriendlyErrors.Explain(ex);
        if (ex.ChuKyDen is { } renewsAt)
            msg += AppText.RenewPrefix() + renewsAt.ToLocalTime().ToString(AppText.RenewDateFormat()) + AppText.RenewSuffix();

        ShowMessage(msg, true);
        switch (ex.Action)
        {
            case HubAction.NewCode or HubAction.SignIn:
                // NewCode and SignIn let the session apply the error before moving to the Start
                // tab.
                LicenseSession.Current.ApplyHubError(ex);
                main.TabIndex = AppTabs.Start;
                break;
            case HubAction.TrialOrBuy:
                main.TabIndex = AppTabs.Start;
                // TrialOrBuy jumps to the plan step with the message as its title and returns
                // without calling Recompute.
                Started = true; Step = StartStep.Goi; PlanTitle = msg;
                return;
            case HubAction.BuyBigger or HubAction.Support:
                main.TabIndex = AppTabs.Settings;
                break;
            case HubAction.UploadMp3:
                // UploadMp3 only sets the quota flag and leaves the tab as it is; unlisted actions
                // just show the message and recompute.
                VoiceQuotaOut = true;
                break;
        }
        Recompute();
    }

    // ---- Chọn mẫu ----

    /// <summary>Chọn một thẻ mẫu.</summary>
    [RelayCommand]
    private void PickSample(SampleCard? card)
    {
        // Marks exactly the picked card by reference; a null card clears every selection.
        foreach (var c in Samples) c.Selected = ReferenceEquals(c, card);
        Sample = card;
    }

    [RelayCommand]
    private void CustomMascot() => main.TabIndex = AppTabs.Channels;

    private string EpisodeFor(string title)
    {
        // Throws when no channel is active; UsePasted catches this and shows it.
        var ch = ActiveChannel.Get(engineContext) ?? throw new InvalidOperationException(AppText.NoChannel());
        var code = ChannelStore.CodeOf(title);
        // Folder name is the title code cut to 40 characters with dashes trimmed at the ends; an
        // empty code falls back to a prefix plus timestamp.
        var stub = code.Length > 0
            ? code[..Math.Min(40, code.Length)].Trim('-')
            : AppText.NewEpisodePrefix() + DateTime.Now.ToString(AppText.NewEpisodeStampFormat());

        // Tập hiện tại chưa có script lẫn giọng thì dùng lại tập đó.
        var current = main.Steps.CurrentRoot;
        if (current != null && !File.Exists(EpisodeSteps.ScriptFile(current))
            && !File.Exists(EpisodeSteps.VoiceFile(current)))
            return current;

        var dir = stub;
        // Adds a counter from 2 until the folder is free: if "abc" exists it tries "abc" +
        // separator + "2", then "3", and so on.
        for (var i = 2; Directory.Exists(ch.EpisodeDir(dir)); i++) dir = stub + AppText.CopySeparator() + i;

        Directory.CreateDirectory(ch.EpisodeDir(dir));
        EpisodeTitle.Save(ch.EpisodeDir(dir), title);
        // UseEpisode gets the folder name, while the caller gets the full path.
        main.Steps.UseEpisode(dir);
        return ch.EpisodeDir(dir);
    }

    /// <summary>Dùng script đã viết sẵn của tập.</summary>
    [RelayCommand]
    private Task UseWritten()
    {
        // With no episode or no written script this does nothing and still returns a completed
        // task.
        var root = main.Steps.CurrentRoot;
        if (root != null && File.Exists(EpisodeSteps.WrittenScript(root)))
            SaveScriptText(root, File.ReadAllText(EpisodeSteps.WrittenScript(root)));
        return Task.CompletedTask;
    }

    /// <summary>Dùng văn bản đã dán.</summary>
    [RelayCommand]
    private void UsePasted()
    {
        if (string.IsNullOrWhiteSpace(Pasted))
        {
            ShowMessage(AppText.NothingPasted(), true);
            return;
        }
        try
        {
            // Title comes from the pasted text; the current episode may be reused.
            var root = EpisodeFor(TitleFromScript(Pasted));
            // The first trimmed line passing IsSampleLine, minus its first two characters,
            // replaces the title EpisodeFor saved.
            var canh = Pasted.Replace(AppText.StrippedText(), AppText.Blank())
                .Split('\n', StringSplitOptions.None)
                .Select(TrimText)
                .FirstOrDefault(IsSampleLine);
            if (canh != null) EpisodeTitle.Save(root, canh[2..]);
            SaveScriptText(root, Pasted);
            // The paste box is cleared only when no caught exception occurred, including when the
            // trial cut prompt opened.
            Pasted = AppText.Blank();
        }
        catch (Exception ex) when (ex is InvalidOperationException or InvalidDataException or IOException)
        {
            // Only these three exception types are caught; any other propagates.
            ShowMessage(FriendlyErrors.Explain(ex), true);
        }
    }

    /// <summary>Lấy tiêu đề: tối đa 6 từ của dòng đầu tiên phù hợp.</summary>
    private static string TitleFromScript(string yen)
    {
      // Comment lines are skipped; from a first line "a b c d e f g" the title is "a b c d e f",
      // and empty input gives an empty title.
      var hg = yen.Replace(AppText.StrippedText(), AppText.Blank())
          .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
      var tua1 = hg.FirstOrDefault(IsNotComment) ?? AppText.Blank();
      return string.Join(' ', tua1.
          Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(6));
    }

    /// <summary>Chọn file script và đưa nội dung vào ô dán.</summary>
    [RelayCommand]
    private void PickScript()
    {
        var rộng = new OpenFileDialog
        {
            Title = AppText.PickScriptTitle(),
            Filter = AppText.ScriptFilter(),
        };
        // A cancelled dialog leaves the paste box unchanged.
        if (rộng.ShowDialog() != true) return;
        try
        {
            // The file only fills the paste box; saving still needs UsePasted.
            Pasted = EpisodeSteps.ReadScriptFile(rộng.FileName);
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException)
        {
            ShowMessage(AppText.ScriptReadFailed() + FriendlyErrors.Explain(ex), true);
        }
    }

    /// <summary>
    /// Ghi script cho tập. Gói thử mà script dài quá thì giữ bản cắt và hỏi trước.
    /// </summary>
    private void SaveScriptText(
        string canyen, string canh, double MaxMinutes = 3, int? speak = default, bool saut = false)
    {
        var canh3 = canh.Replace(AppText.StrippedText(), AppText.Blank()).Trim();
        // Text with ScriptMarker only gets the end appended, other text is wrapped with start and
        // end; this wrapped form is used for measuring and channelHint, while the saved file takes
        // canh3.
        var lu = canh3.Contains(AppText.ScriptMarker(), StringComparison.Ordinal)
            ? canh3 + AppText.ScriptEnd() : AppText.ScriptStart() + canh3 + AppText.ScriptEnd();

        string txt = NewEpisode.SpokenPart(lu);

        if (IsTrial)
        {
            // On trial, the spoken part is measured against MaxMinutes (default 3) and the
            // optional speak value.
            var cuocmoi = TrialCut.CutScript(txt, MaxMinutes, speak);
            if (cuocmoi.NeedsCut)
            {
                // Nothing is written on this path; the pending cut, wrapped text and saut flag are
                // kept for the cut prompt.
                activeScript = cuocmoi;
                channelHint = lu;
                readAfterCut = saut;
                string summary;
                // With MaxMinutes 3 and a speak value, kept 2.5 (below 2.8) picks the limit
                // wording; kept 2.9, or no speak value, picks total-versus-kept wording.
                if (speak is { } d && cuocmoi.KeptMinutes < MaxMinutes - 0.2)
                    summary = AppText.CutLimitStart() + d.ToString(AppText.LimitFormat())
                        + AppText.CutLimitKept() + cuocmoi.KeptMinutes.ToString(AppText.MinutesFormat())
                        + AppText.CutEnd();
                else
                    summary = AppText.CutTotalStart() + cuocmoi.TotalMinutes.ToString(AppText.MinutesFormat())
                        + AppText.CutTotalKept() + cuocmoi.KeptMinutes.ToString(AppText.MinutesFormat())
                        + AppText.CutEnd();
                CutSummary = summary;
                CutRemoved = cuocmoi.Removed;
                CutOpen = true;
                return;
            }
        }

        // Reached off trial or when no cut is needed; steps refresh and Recompute follows so the
        // view sees the new file.
        EpisodeSteps.SaveScript(canyen, canh3);
        main.Steps.Refresh();
        Recompute();
    }

    [RelayCommand]
    private void RefuseCut() => CutOpen = false;

    // ---- Giọng đọc ----

    private void SetVoiceError(string root, string? why)
    {
        VoiceNote = null;
        VoiceError = why;
        // The general message is cleared only when it repeats this error, so the error is not
        // shown twice.
        if (why != null && Message == why)
        {
            Message = null;
        }
        // Retry is offered only when a voice file exists.
        CanRetryBuild = File.Exists(EpisodeSteps.VoiceFile(root));
    }

    /// <summary>
    /// Invariant culture keeps the decimal point the same in every locale.
    /// </summary>
    private static string FormatSeconds(double seconds) =>
        seconds.ToString(AppText.SecondsFormat(), CultureInfo.InvariantCulture);

    private static string CachedVoicePath(string runtimeDir, string episodeName) =>
        Path.Combine(runtimeDir, AppText.VoiceCacheDir(), AppText.VoiceCacheSubdir(), episodeName + AppText.VoiceCacheExt());

    [RelayCommand]
    private void PlayTail()
    {
        if (cutAudio == null) return;
        mediaPlayer.Open(new Uri(cutAudio));
        mediaPlayer.Play();
    }

    [RelayCommand]
    private void DropCut()
    {
        // Stops the preview and closes the cut prompt before any files are removed.
        mediaPlayer.Stop();
        mediaPlayer.Close();
        VoiceCutOpen = false;
        var root = main.Steps.CurrentRoot;
        // The voice file is removed only while no plan exists for the episode, so a voice with a
        // plan is kept.
        if (root != null && File.Exists(EpisodeSteps.VoiceFile(root)) && !File.Exists(new PlanPaths(root).Plan))
        {
            File.Delete(EpisodeSteps.VoiceFile(root));
        }
        var current = main.Steps.CurrentRoot;
        if (current != null)
        {
            var ch = ActiveChannel.Get(engineContext);
            if (ch is not null)
            {
                // The cached copy is found by episode folder name under the channel runtime folder
                // from ChannelRuntime.Ensure.
                var cached = CachedVoicePath(ChannelRuntime.Ensure(engineContext, ch), Path.GetFileName(current));
                if (File.Exists(cached))
                {
                    File.Delete(cached);
                }
            }
        }
    }

    /// <summary>Chỉ giữ các mục bắt đầu trước mốc <paramref name="seconds"/>.</summary>
    private static void TrimItemsAfter(string path, double seconds)
    {
        // A missing file or a plan without an items array is left untouched.
        if (!File.Exists(path)) return;
        var plan = PlanJson.ParseObject(File.ReadAllText(path));
        if (plan[AppText.ItemsKey()] is not JsonArray items) return;
        var kept = new JsonArray();
        foreach (var item in items.OfType<JsonObject>())
        {
            // Start is in milliseconds: 12500 ms with seconds 12 gives 12.5, which is dropped; an
            // item with no start counts as 0 and stays for any positive mark.
            var ms = item[AppText.TimeKey()]?[AppText.StartKey()]?.GetValue<double>();
            if (ms.GetValueOrDefault() / 1000d < seconds)
            {
                // DeepClone is needed because a JsonNode can have only one parent, and adding the
                // original would throw.
                kept.Add(item.DeepClone());
            }
        }
        plan[AppText.ItemsKey()] = kept;
        File.WriteAllText(path, plan.ToJsonString());
    }

    [RelayCommand]
    private void GoReview()
    {
        if (main.Steps.GoReviewCommand.CanExecute(null))
        {
            main.Steps.GoReviewCommand.Execute(null);
        }
    }

    [RelayCommand]
    private void Export()
    {
        var root = main.Steps.CurrentRoot;
        if (root != null)
        {
            // Opens the current episode before rendering; with none, RenderFull runs without an
            // Open call.
            main.Open(root);
        }
        main.RenderFull();
        ShowMessage(AppText.RenderStarted());
    }

    public void RenderEnded(RenderStatus status, string error)
    {
        if (status == RenderStatus.Failed)
        {
            ShowMessage(AppText.RenderFailed() + FriendlyErrors.ExplainRender(error), true);
        }
        else
        {
            // Success just clears the message.
            ShowMessage(AppText.Blank());
        }
        Recompute();
    }

    [RelayCommand]
    private void Cancel()
    {
        // Busy drops at once, without waiting for the job to stop.
        busyCancellation?.Cancel();
        Busy = false;
    }

    [RelayCommand]
    private void OpenExports() => main.ShowExportsTabCommand.Execute(null);

    public ObservableCollection<VoiceRow> Voices => voiceRows;

    /// <summary>
    /// "Use existing" shows only with a voice and no retry option.
    /// </summary>
    public bool ShowUseExisting => HasVoice && !CanRetryBuild;

    public bool HasVoices => Voices.Count > 0;

    public bool ShowFirstVoice => ShowSampleVoice && !HasVoice;

    public bool ShowReadAgain => ShowSampleVoice && HasVoice;

    private void UpdatePlayer()
    {
        // The flag stays set while player-driven values are written and is reset in finally even
        // if a step throws.
        updatingFromPlayer = true;
        try
        {
            if (mediaPlayer.NaturalDuration.HasTimeSpan)
            {
                // Length is at least 1 second, so very short media still gives a non-zero range.
                PlayerLength = Math.Max(1d, mediaPlayer.NaturalDuration.TimeSpan.TotalSeconds);
            }
            PlayerPosition = mediaPlayer.Position.TotalSeconds;
            PlayerTime = FormatTime(mediaPlayer.Position) + AppText.TimeSeparator() + FormatTime(TimeSpan.FromSeconds(PlayerLength));
            // Reaching the end stops playback and the timer.
            if (mediaPlayer.NaturalDuration.HasTimeSpan && mediaPlayer.Position >= mediaPlayer.NaturalDuration.TimeSpan)
            {
                StopVoice();
            }
        }
        finally
        {
            updatingFromPlayer = false;
        }
    }

    /// <summary>
    /// Hours appear only from one hour up.
    /// </summary>
    private static string FormatTime(TimeSpan time) =>
        time.ToString(time.TotalHours >= 1d ? AppText.LongTimeFormat() : AppText.ShortTimeFormat());

    public void RefreshVoices()
    {
        Voices.Clear();
        var root = main.Steps.CurrentRoot;
        HasVoice = root != null && File.Exists(EpisodeSteps.VoiceFile(root));
        if (root != null)
        {
            foreach (var entry in VoiceLibrary.List(root, null))
            {
                // Rows are rebuilt, so the one matching the file still open in the player is
                // marked playing again.
                Voices.Add(new VoiceRow(entry, VoiceLibrary.InUse(root, entry))
                {
                    Playing = playingRow?.Entry.File == entry.File && PlayerOpen
                });
            }
        }
        // Retry can only stay on or be turned off here, and it goes off when the voice file is
        // gone.
        CanRetryBuild = CanRetryBuild && HasVoice;
        // Notifies the dependent voice properties, whose names come from AppText.
        OnPropertyChanged(AppText.VoiceListProperty());
        OnPropertyChanged(AppText.VoiceUseProperty());
        OnPropertyChanged(AppText.VoiceFirstProperty());
        OnPropertyChanged(AppText.VoiceAgainProperty());
        OnPropertyChanged(AppText.VoiceFlagProperty());
    }

    [RelayCommand]
    private void PlayVoice(VoiceRow? row)
    {
        if (row is null) return;
        // Clicking the row that is playing stops it.
        if (playingRow?.Entry.File == row.Entry.File && PlayerOpen)
        {
            StopVoice();
            return;
        }
        StopVoice();
        // A missing file refreshes the list instead of playing.
        if (!File.Exists(row.Entry.File))
        {
            RefreshVoices();
            return;
        }
        mediaPlayer.Open(new Uri(row.Entry.File));
        mediaPlayer.Play();
        playingRow = row;
        row.Playing = true;
        PlayerLabel = row.Label;
        PlayerPosition = 0d;
        PlayerTime = AppText.Blank();
        PlayerOpen = true;
        if (!playerTimer.IsEnabled)
        {
            // Removing before adding keeps a single Tick handler.
            playerTimer.Tick -= OnPlayerTick;
            playerTimer.Tick += OnPlayerTick;
            playerTimer.Start();
        }
    }

    private void OnPlayerTick(object? sender, EventArgs e) => UpdatePlayer();

    [RelayCommand]
    private void StopVoice()
    {
        playerTimer.Stop();
        mediaPlayer.Stop();
        mediaPlayer.Close();
        if (playingRow is not null)
        {
            playingRow.Playing = false;
        }
        // All rows are cleared because a refresh may have replaced the row playingRow points to.
        foreach (var row in Voices)
        {
            row.Playing = false;
        }
        playingRow = null;
        PlayerOpen = false;
    }

    [RelayCommand]
    private void ReportProblem() => main.TabIndex = AppTabs.Settings;

    public bool HasScript
    {
        get
        {
            var root = main.Steps.CurrentRoot;
            // Either the script file or the written script counts.
            return root != null && (File.Exists(EpisodeSteps.ScriptFile(root)) || File.Exists(EpisodeSteps.WrittenScript(root)));
        }
    }

    public bool HasOutline
    {
        get
        {
            var root = main.Steps.CurrentRoot;
            // True only when the outline file exists under the episode's outline folder.
            return root != null && File.Exists(Path.Combine(root, AppText.OutlineDir(), AppText.OutlineFile()));
        }
    }
}
