/*
 * Account, license and player-bridge logic of the main view model. License state comes from the
 * shared `LicenseSession`. `StartLicense` hooks its `Changed` event and a timer heartbeat, and
 * both end in `RefreshLicenseState`. That method rebuilds the account strings and the reminder
 * list, then updates quota and the Start panel. The player is driven by JSON objects:
 * `SendToPlayer` posts them through the `PostToPlayer` delegate the view supplies.
 * `OnPlayerMessage` handles replies by their command key, sets player flags and completes
 * whichever pending task sources (load, byte count, marked frame, result) are waiting.
 */
using System.IO;
using System.Text.Json.Nodes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Inbox;
using SelviVan.Plan;
using SelviVan.Processes;
using SelviVan.Store;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using IxtaVel.App.Views;
using Wpf.Ui.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Win32;

namespace IxtaVel.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    // ---------- license + account ----------

    public event Action<Channel, string, string, string>? RigEditorWanted
    {
        // The event is backed by the `rigEditorHandlers` delegate field, so `OpenRigEditor` can
        // raise it directly.
        add => rigEditorHandlers += value;
        remove => rigEditorHandlers -= value;
    }

    public void OpenRigEditor(Channel channel, string file, string sha1, string src)
    {
        // With no subscriber this is a no-op, so nothing opens.
        rigEditorHandlers?.Invoke(channel, file, sha1, src);
    }

    public void UseChannel(Channel channel)
    {
        // Render directories are paths, so they are compared ignoring case. Reselecting the
        // channel already in use returns early and keeps the plan checker and loaded episodes.
        if (activeRenderDir != null
            && activeRenderDir.Equals(ChannelRuntime.RenderDir(EngineContext.Current, channel), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        // The old channel's render dir and plan checker are dropped before reloading, so nothing
        // from the previous channel is reused.
        activeRenderDir = null;
        planChecker?.Dispose();
        planChecker = null;

        try
        {
            LoadEpisodes();
            // The selected episode survives only if the new channel's list still contains it.
            // Otherwise the selection is cleared.
            if (Episode != null && !EpisodeList.Any(IsCurrentEpisode))
            {
                Episode = null;
            }
            steps?.Reload();
            // Listeners hear of the change only after the reload succeeded. An IO or
            // invalid-operation failure is shown as an error message instead, and no listener is
            // told.
            channelChangedHandlers?.Invoke();
        }
        catch (IOException ex) { Say(FriendlyErrors.Explain(ex), true); }
        catch (InvalidOperationException ex) { Say(FriendlyErrors.Explain(ex), true); }
    }

    public void StartLicense()
    {
        LicenseSession session = LicenseSession.Current;

        // The session may raise `Changed` from a heartbeat continuation, so the refresh is
        // marshalled to the UI thread, where bound properties and the `Reminders` collection are
        // changed.
        session.Changed += () => Application.Current.Dispatcher.Invoke(RefreshLicenseState);

        autoRefreshTimer.Tick += async (_, _) => await session.HeartbeatAsync(false, CancellationToken.None);
        autoRefreshTimer.Start();

        // Refreshing now shows the cached state before the first heartbeat answers. That
        // heartbeat's task is discarded, and its effect arrives later through `Changed`.
        RefreshLicenseState();
        _ = session.HeartbeatAsync(false, CancellationToken.None);
    }

    private void RefreshLicenseState()
    {
        LicenseSession session = LicenseSession.Current;
        // This reads the level before it is overwritten below. It is true only when the last
        // refresh already showed an error and the state is still GoiHet or MayDaGo, so the
        // no-render message is said once on entering those states, not on every heartbeat.
        bool wasSilent = LicenseLevel == AppText.ErrorKey()
                      && session.State is LicenseState.GoiHet or LicenseState.MayDaGo;
        LicenseInfo? license = session.Info;

        // Credits read remaining then monthly. For example, `VeConLai` 12 and `VeThang` 30 give
        // "12", the separator, "30", then the suffix. Without a plan a dash is shown.
        string days = license != null && license.CoGoi
            ? $"{license.VeConLai}{AppText.CreditSeparator()}{license.VeThang}{AppText.CreditSuffix()}"
            : AppText.Dash();

        (string level, string text) = session.State switch
        {
            LicenseState.HoatDong      => (AppText.ReadyKey(), license?.GoiTen + AppText.Bullet() + days),
            LicenseState.BiKhoa        => (AppText.WarnKey(), AppText.LicenseShortBlocked()),
            LicenseState.HetHan        => (AppText.ErrorKey(), AppText.LicenseShortHetHan()),
            LicenseState.MayDaGo       => (AppText.ErrorKey(), AppText.LicenseShortBiThuHoi()),
            LicenseState.GoiHet        => (AppText.ErrorKey(), AppText.LicenseShortGoiHet()),
            LicenseState.GoiHetFree    => (AppText.ErrorKey(), AppText.LicenseShortGoiHetFree()),
            LicenseState.HetNgoaiTuyen => (AppText.ErrorKey(), AppText.LicenseShortUnverified()),
            LicenseState.ChuaCoGoi     => (AppText.WarnKey(), AppText.NoPlan()),
            _                          => (AppText.ErrorKey(), AppText.LicenseShortWorking())
        };
        // The state switch above gives each state a level key and short text. Any state not listed
        // falls back to the error level with the "working" text.
        LicenseLevel = level;
        LicenseShort = text;
        // When license info exists, the email is prefixed to the short text.
        LicenseText  = license != null ? license.Email + AppText.Bullet() + text : text;
        AccountEmail = license?.Email ?? AppText.LicenseShortWorking();
        // No plan shows `NoPlan`. A paid plan shows its name and channel limit. A trial shows its
        // name and seconds limit, using 180 when `ThuToiDaGiay` is null.
        AccountPlan  = license == null || !license.CoGoi
            ? AppText.NoPlan()
            : !license.DungThu
                ? $"{license.GoiTen}{AppText.PlanChannelsPrefix()}{license.KenhToiDa}{AppText.PlanChannelsSuffix()}"
                : $"{license.GoiTen}{AppText.TrialSecondsPrefix()}{license.ThuToiDaGiay ?? 180}{AppText.TrialSecondsSuffix()}";

        // The reset date is appended only for a non-trial plan with a known cycle end, shown in
        // local time. Otherwise a dash follows the credit count.
        AccountUse = license == null || !license.CoGoi
            ? AppText.Dash()
            : $"{AppText.CreditsLeftPrefix()}{license.VeConLai}{AppText.CreditSeparator()}{license.VeThang}{AppText.CreditSuffix()}" +
              (license.ChuKyDen is DateTime resetAt && !license.DungThu
                  ? AppText.ResetPrefix() + resetAt.ToLocalTime().ToString(AppText.ResetDateFormat())
                  : AppText.Dash());

        // the plan that runs after the current one, if one is already registered
        NextPlan? next = license?.GoiKeTiep;
        // The product label is replaced by a dash inside the next plan's name, and its start date
        // is converted to local time.
        AccountNext = next == null ? null
            : AppText.NextPlanPrefix()
              + next.GoiTen.Replace(AppText.ProductLabel(), AppText.Dash(), StringComparison.Ordinal)
              + AppText.NextPlanFrom()
              + next.BatDau.ToLocalTime().ToString(AppText.NextPlanDateFormat());

        // A single notification covers the bindings that depend on the license.
        OnPropertyChanged(AppText.LicenseDependentProperty());
        RebuildReminders();
        // wasSilent suppresses the repeat. A refresh that stays in GoiHet or MayDaGo shows the
        // no-render message only the first time.
        if ((session.State is LicenseState.GoiHet or LicenseState.MayDaGo) && !wasSilent)
        {
            Say(session.WhyNoRender() ?? AppText.Dash(), true);
        }

        // Quota and the Start panel are updated last, after this view model's own license
        // properties are set.
        Channels.RefreshQuota();
        Start.LicenseChanged();
    }

    /// <summary>
    /// The reminders the hub sent for this user.
    /// </summary>
    public ObservableCollection<Reminder> Reminders => reminderItems;

    public bool ShowLockedDesk
    {
        get
        {
            // The locked desk appears only in customer builds on the Review or Export tab, and
            // only when license info exists without a desk. Missing info gives false.
            if (EngineContext.Current.IsCustomer && (TabIndex == AppTabs.Review || TabIndex == AppTabs.Export))
            {
                LicenseInfo? license = LicenseSession.Current.Info;
                return license != null && !license.HasDesk;
            }
            return false;
        }
    }

    [RelayCommand]
    private void StartTrial()
    {
        // Switches to the Start tab first, so the trial flow runs where its UI is shown.
        TabIndex = AppTabs.Start;
        Start.TrialCommand.Execute(null);
    }

    private void RebuildReminders()
    {
        LicenseSession session = LicenseSession.Current;
        // Snoozes are stored as date stamps in this same format. A reminder snoozed on an earlier
        // day no longer matches `today` and comes back.
        string today = DateTime.Now.ToString(AppText.DateStampFormat());
        // The list is cleared and refilled on every rebuild, not diffed.
        Reminders.Clear();
        foreach (Reminder reminder in SelviVan.Hub.Reminders.For(session.Info, session.State, session.Now(),
                     key => Settings.NhacTat.TryGetValue(key, out string? day) && day == today, hubTooNew))
        {
            Reminders.Add(reminder);
        }
    }

    /// <summary>
    /// The `hubTooNew` flag is never reset here, so the update reminder keeps being offered on
    /// later rebuilds.
    /// </summary>
    public void HubAsksForUpdate()
    {
        // Once the hub asks for an update, hubTooNew stays set. Every later rebuild passes it to the
        // reminder list.
        hubTooNew = true;
        RebuildReminders();
    }

    [RelayCommand]
    private void RouteAccountLink(string tab)
    {
        // Only the account tab key leads to Settings and starts an update check without awaiting
        // it. Every other value opens the purchase flow.
        if (tab == AppText.AccountTabKey())
        {
            TabIndex = AppTabs.Settings;
            _ = CheckUpdateAsync();
            return;
        }
        BuyLicense();
    }

    [RelayCommand]
    private void SnoozeReminder(string id)
    {
        // A null id is ignored, so no empty snooze entry is stored.
        if (id == null)
        {
            return;
        }
        // Recording today's stamp and saving it keeps the reminder hidden for the rest of the day,
        // even across restarts.
        Settings.NhacTat[id] = DateTime.Now.ToString(AppText.DateStampFormat());
        Settings.Save();
        RebuildReminders();
    }

    [RelayCommand]
    private void ToggleAccount()
    {
        // Without license info there is no account panel to toggle, so the user is sent to the
        // Start tab.
        if (LicenseSession.Current.Info == null)
        {
            TabIndex = AppTabs.Start;
            return;
        }
        AccountOpen = !AccountOpen;
    }

    public void JoinNeeded()
    {
        EngineContext engine = EngineContext.Current;
        // `ShowDialog` runs a nested message loop, so `JoinNeeded` can be reached again while the
        // window is open. The `isJoinDialogOpen` flag stops a second window from opening.
        if (!EngineHost.NeedsJoin(engine) || isJoinDialogOpen)
        {
            return;
        }
        isJoinDialogOpen = true;
        try
        {
            // The join window opens only after the setup plan reports the join step done.
            if (new SetupPlan(engine).StepDone(AppText.JoinStep()))
            {
                Window joinWindow = new JoinWindow(engine) { Owner = Application.Current.MainWindow };
                joinWindow.ShowDialog();
            }
        }
        finally
        {
            // The flag is reset in `finally`, so a failing window does not block later join
            // prompts.
            isJoinDialogOpen = false;
        }
    }

    public void OpenedFromWeb()
    {
        // Called when the app is opened from the web. License info may have changed, so the state
        // is refreshed before the window is brought to front.
        RefreshLicenseState();
        Application.Current.MainWindow?.Activate();
    }

    public void ChannelSwitched()
    {
        // Unlike `UseChannel`, this reloads without the same-channel check, plan-checker reset or
        // episode clearing. It also raises the channel property.
        Steps.Reload();
        LoadEpisodes();
        OnPropertyChanged(AppText.ChannelProperty());
    }

    public CancellationToken AppClosing => cancelSource.Token;

    public void ShowHubAction(HubException ex)
    {
        Say(FriendlyErrors.Explain(ex), true);
        Start.ShowAction(ex);
    }

    public string UserDirText => EngineContext.Current.UserDir;

    public string MachineText
    {
        get
        {
            if (!IsCustomer)
            {
                return AppText.Dash();
            }
            // Each read builds a new setup plan and runs a fresh machine check, so the text
            // reflects current RAM, disk and cores.
            MachineCheck check = new SetupPlan(EngineContext.Current).Check();
            return AppText.RamLabel() + check.RamGb.ToString(AppText.RamFormat())
                 + AppText.FreeDiskLabel() + check.FreeGb.ToString(AppText.OneDecimalFormat())
                 + AppText.CoresLabel() + check.Cores
                 + AppText.EstimateLabel() + check.EstimateMinutes.ToString(AppText.OneDecimalFormat())
                 + AppText.EstimateSuffix() + check.Warning;
        }
    }

    [RelayCommand]
    private void BuyLicense() => Start.BuyCommand.Execute(null);

    [RelayCommand]
    private void ChooseUserFolder()
    {
        // The picker starts at the current user folder. Cancelling returns before anything is
        // saved.
        OpenFolderDialog picker = new()
        {
            Title = AppText.ChooseUserDirTitle(),
            InitialDirectory = EngineContext.Current.UserDir
        };
        if (picker.ShowDialog() != true)
        {
            return;
        }
        EngineContext.Current.SaveUserDir(picker.FolderName);
        // Raised after saving, so `UserDirText` rebinds to the new folder.
        OnPropertyChanged(AppText.UserDirProperty());
        Say(AppText.UserDirSaved(), false);
    }

    [RelayCommand]
    private void OpenSetupWindow()
    {
        EngineContext engine = EngineContext.Current;
        // The setup window is modal and owned by the main window, so it stays above it.
        Window setupWindow = new SetupWindow(new SetupPlan(engine)){ Owner = Application.Current.MainWindow };
        setupWindow.ShowDialog();
    }

    // ---------- tech ----------

    public string TechInfo
    {
        get
        {
            EngineContext engine = EngineContext.Current;
            // One labelled line each for version, folders and OS with core count.
            return string.Join(AppText.NewLine(),
                $"{AppText.ProductLabel()}{engine.Version}",
                $"{AppText.UserDirLabel()}{engine.UserDir}",
                $"{AppText.MachineDirLabel()}{engine.MachineDir}",
                $"{AppText.LogsDirLabel()}{engine.LogsDir}",
                $"{AppText.RuntimeDirLabel()}{engine.RuntimeDir}",
                $"{AppText.SystemLabel()}{Environment.OSVersion.Version}{AppText.CoresOpen()}{Environment.ProcessorCount}{AppText.CoresClose()}");
        }
    }

    // ---------- report ----------

    public bool ReportIdle => !ReportSending;

    /// <summary>
    /// The file's existence is checked on every read, so a deleted report turns this false.
    /// </summary>
    public bool HasReportFile => reportFile != null && File.Exists(reportFile);

    [RelayCommand]
    private void RevealReportFile()
    {
        // The field is copied first, so the null check and the reveal use the same path.
        string? path = reportFile;
        if (path != null)
        {
            FileShow.Reveal(path);
        }
    }

    [RelayCommand]
    private void ShowRenderBlock()
    {
        LicenseSession session = LicenseSession.Current;
        // The tab changes to Settings even when no reason is given. A message is shown only if the
        // session returns one.
        TabIndex    = AppTabs.Settings;
        string? why = session.WhyNoRender();
        if (why != null)
        {
            Say(why, true);
        }
    }

    // ---------- the frames as the document describes them ----------

    public int Fps => currentPlan?.Fps ?? 30;
    public ObservableCollection<EpisodeInfo> EpisodeList    => episodeItems;
    public ObservableCollection<SceneItem>   Scenes         => sceneItems;
    public ObservableCollection<CueItem>     Cues           => cueItems;
    public ObservableCollection<NoteItem>    Notes          => noteItems;
    public ObservableCollection<LogItem>     LogEntries     => logEntries;
    public ObservableCollection<ProposalItem> ProposalItems => proposalItems;
    public ObservableCollection<InboxRow>    InboxRows      => inboxItems;
    public ObservableCollection<ExportRow>   Exports        => exportItems;

    public bool IsReviewTab => TabIndex == AppTabs.Review;
    public string Title => Episode?.Name ?? AppText.DefaultTitle();
    public bool HasEpisode => Episode != null;
    /// <summary>
    /// Relies on the Review to Export tabs being numbered as one contiguous range.
    /// </summary>
    public bool ShowNoEpisode => !HasEpisode && TabIndex is >= AppTabs.Review and <= AppTabs.Export;

    public bool ShowNextStrip => HasEpisode && TabIndex != AppTabs.Start && TabIndex != AppTabs.Referral;

    public string NoEpisodeText => IsCustomer
        ? AppText.NoEpisodeCustomer()
        : AppText.NoEpisodeDev();

    /// <summary>
    /// Both halves use `TimeOf`, for example "00:02:13:10" style output, depending on the
    /// separators.
    /// </summary>
    public string TimeText => $"{TimeOf(CurrentFrame)}{AppText.TimeSeparator()}{TimeOf(TotalFrames)}";
    public string PlayText => Playing ? AppText.PauseWord() : AppText.PlayWord();
    public SymbolRegular PlaySymbol => Playing ? SymbolRegular.Pause24 : SymbolRegular.Play24;

    /// <summary>
    /// Splits a frame count at 30 frames per second. Frame 4000 gives 4000/30 = 133 seconds, so 2
    /// minutes, 133 % 60 = 13 seconds, and 4000 % 30 = 10 frames.
    /// </summary>
    public static string TimeOf(int frame)
    {
        string format = AppText.FrameNumberFormat();
        return (frame / 30 / 60).ToString(format) + AppText.MinuteSeparator()
             + (frame / 30 % 60).ToString(format) + AppText.SecondSeparator()
             + (frame % 30).ToString(format);
    }

    // ---------- player control ----------

    public Action<JsonObject>? PostToPlayer
    {
        // Set by the view hosting the player. While it is null, `SendToPlayer` drops every
        // command.
        get => postToPlayer;
        set => postToPlayer = value;
    }

    public Func<NoteRegion, string, Task<bool>>? CaptureCrop
    {
        get => cropCapturer;
        set => cropCapturer = value;
    }

    public bool PlayerReady
    {
        get => playerReady;
        private set => playerReady = value;
    }

    public bool PlayerLoaded
    {
        get => playerLoaded;
        private set => playerLoaded = value;
    }

    public (double L, double T, double W, double H, double Native) PlayerRect
    {
        get => playerRect;
        private set => playerRect = value;
    }

    private void SendToPlayer(string cmd, JsonObject? extra = null)
    {
        // A caller-supplied object is modified in place: the command key is written into it before
        // posting.
        JsonObject m = extra ?? new JsonObject();
        m[AppText.CmdKey()] = cmd;
        PostToPlayer?.Invoke(m);
    }

    // ---------- messages from the player ----------

    public void OnPlayerMessage(JsonObject m)
    {
        // Messages without a command key are ignored.
        string? cmd = PlanDoc.Str(m, AppText.CmdKey());
        if (cmd == null)
        {
            return;
        }

        if (cmd == AppText.ReadyKey())
        {
            // On ready, the plan, scene list, mute and quality are pushed, so a freshly started
            // player matches the view model.
            PlayerReady = true;
            PushPlanRoot();
            PushSceneList();
            SendToPlayer(AppText.MuteCommand(), new JsonObject { [AppText.ValueKey()] = Muted });
            SendToPlayer(AppText.QualityCommand(), new JsonObject
            {
                [AppText.ValueKey()] = HalfQuality ? AppText.HalfQualityValue() : AppText.FullQualityValue()
            });
        }
        else if (cmd == AppText.LoadedMessage())
        {
            // The frame count is set and the byte-count waiter completed before `PlayerLoaded` and
            // the load waiter. Code awaiting the load therefore sees both values. `TrySet*` keeps
            // a repeated message from throwing.
            TotalFrames = (int)PlanDoc.Num(m, AppText.FramesKey(), 0);
            byteCountSource?.TrySetResult((long)PlanDoc.Num(m, AppText.BytesKey(), 0));
            PlayerLoaded = true;
            playerLoadSource?.TrySetResult();
        }
        else if (cmd == AppText.FrameKey())
        {
            ApplyFrame((int)PlanDoc.Num(m, AppText.FrameKey(), 0));
        }
        else if (cmd == AppText.PlayingMessage())
        {
            // A missing value counts as not playing. Pausing refreshes the detail view for the
            // frame stopped on.
            Playing = m[AppText.ValueKey()]?.GetValue<bool>() ?? false;
            if (!Playing)
            {
                RefreshDetail();
            }
        }
        else if (cmd == AppText.MarkedMessage())
        {
            // The marked frame is kept in `markedFrames` and also handed to whoever awaits the
            // next mark.
            markedFrames.Add((int)PlanDoc.Num(m, AppText.MarkedFrameKey(), 0));
            markedFrameSource?.TrySetResult((int)PlanDoc.Num(m, AppText.MarkedFrameKey(), 0));
        }
        else if (cmd == AppText.RectMessage())
        {
            // Missing position fields default to 0, and the native scale defaults to 1.
            PlayerRect = (PlanDoc.Num(m, AppText.LeftKey(), 0),
                          PlanDoc.Num(m, AppText.TopKey(), 0),
                          PlanDoc.Num(m, AppText.WidthKey(), 0),
                          PlanDoc.Num(m, AppText.HeightKey(), 0),
                          PlanDoc.Num(m, AppText.NativeKey(), 1));
        }
        else if (cmd == AppText.PinMessage())
        {
            // The pin tool is switched off before marking, so a pin is one-shot. A pin is a region
            // with zero width and height. `MarkAsync` is not awaited here.
            PinTool = false;
            MarkAsync(new NoteRegion(PlanDoc.Num(m, AppText.XKey(), 0), PlanDoc.Num(m, AppText.YKey(), 0), 0, 0));
        }
        else if (cmd == AppText.RegionMessage())
        {
            // Like a pin, the region tool turns off after one use, but here the mark carries the
            // drawn width and height.
            RegionTool = false;
            MarkAsync(new NoteRegion(PlanDoc.Num(m, AppText.XKey(), 0), PlanDoc.Num(m, AppText.YKey(), 0),
                PlanDoc.Num(m, AppText.RegionWidthKey(), 0), PlanDoc.Num(m, AppText.RegionHeightKey(), 0)));
        }
        else if (cmd == AppText.PanelMessage())
        {
            // Opens the side panel directly on the Notes tab.
            PanelOpen = true;
            PanelTab = PanelTabs.Notes;
        }
        else if (cmd == AppText.ResultMessage())
        {
            // The whole message is handed to the waiter, which reads its own fields.
            jsonResultSource?.TrySetResult(m);
        }
        else if (cmd == AppText.ErrorKey())
        {
            // Besides the error message, only the byte-count waiter is failed. Other pending
            // waiters are left as they are.
            Say(AppText.PlayerErrorPrefix() + PlanDoc.Str(m, AppText.MessageKey()), true);
            byteCountSource?.TrySetException(new InvalidDataException(PlanDoc.Str(m, AppText.MessageKey())));
        }
    }
}
