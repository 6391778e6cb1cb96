/*
 * Starts the desktop app. It first sets up rolling file logging and a handler for unhandled UI
 * exceptions. For customer installs only, Initialize then refuses a second instance and runs the
 * setup, license, join and sample steps before any main window exists. After that the main view
 * model and window are built, and the window is sized to an emulated screen or from saved
 * settings. Command-line flags then drive self-tests, opening an episode and help screenshots, and
 * OnExit releases the view model, stray ffmpeg processes and the log.
 */
using System.Windows;
using System.Windows.Media;
using IxtaVel.App.Services;
using IxtaVel.App.Views;
using SelviVan.Engine;
using SelviVan.Engine.Review;
using SelviVan.Hub;
using SelviVan.Media;
using Serilog;
using Application = System.Windows.Application;
using AppText = IxtaVel.App.Resources.AppText;
using StringTable = global::Resources.StringTable;

namespace IxtaVel.App;

public partial class App : Application
{
    private ViewModels.MainViewModel? _vm;
    /// <summary>
    /// Kept in a field for the app's lifetime so the named mutex stays owned while this instance
    /// runs.
    /// </summary>
    private Mutex? _instance;

    private async Task<bool> Initialize(EngineContext engine, string[] args)
    {
        // Zweiter Start auf derselben Maschine wird abgewiesen.
        _instance    = new(true, $"Global\\IxtaVel.{Hashing.Short(engine.MachineDir)}", out var first);
        // The Global prefix makes the name machine-wide, and the name is a short hash of the
        // machine directory, so a second process with the same directory finds the mutex already
        // owned.
        if (!first)
        {
            MessageBox.Show(Strings.AlreadyRunning, Strings.Title);
            // Returning false makes OnStartup shut the app down before any window is built.
            return false;
        }

        // Die Dialoge der Einrichtung dürfen die App beim Schließen nicht beenden.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        try
        {
            var license = LicenseSession.Current;

            var plan = new SetupPlan(engine);
            // The setup wizard is skipped when one argument equals the Screenshot command name,
            // even if setup is incomplete.
            if (!plan.IsComplete() && !args.Contains(nameof(RemoteCommand.Screenshot)))
            {
                var setup = new SetupWindow(plan);
                // ShowDialog gives null or false when the wizard is closed or cancelled, and both
                // abort startup.
                if (setup.ShowDialog() != true) return false;
            }

            // Detect runs skip loading the license; a HubException is only logged so startup goes
            // on without the cache, while other exceptions leave Initialize.
            if (!args.Contains(nameof(RemoteCommand.Detect)))
                try { license.Load(); }
                catch (HubException error) { Log.Warning(error, "license cache not loaded"); }

            if (EngineHost.NeedsJoin(engine))
            {
                var join = new JoinWindow(engine);
                // The join dialog's result is not checked, so startup continues either way.
                join.ShowDialog();
            }

            await SampleChannel.EnsureAsync(engine);

            Workspace.Ensure(engine, Path.Combine(AppContext.BaseDirectory, "SelviVan", Workspace.FileName));
            return true;
        }
        finally
        {
            // Restored in finally, so a failing or aborted setup still leaves the rule that
            // closing the last window ends the app.
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }
    }

    /// <summary>
    /// The colours the views look up under the table's keys: the terminal's and the overlay's
    /// web view backgrounds, and the web windows' background brush.
    /// </summary>
    private void AddWebColours()
    {
        Resources[AppText.DF()] = Color.FromRgb(0x1E, 0x1E, 0x1E);
        Resources[AppText.Dd()] = Colors.White;
        Resources[StringTable.ds()] = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        AddWebColours();

        // Returns the argument right after the first occurrence of name, or null when name is
        // absent or last: for "--open", "x" it yields "x", and a bare trailing "--help" yields
        // null.
        string? FindArgValue(string name) => e.Args.SkipWhile(arg => arg != name).Skip(1).FirstOrDefault();

        // Customer installs log to the engine's logs directory, others to a logs folder under the
        // app settings directory.
        var logs = Path.Combine(
            EngineContext.Current.IsCustomer
                ? EngineContext.Current.LogsDir
                : Path.Combine(AppSettings.Dir, "logs"), "ixtavel-.log");
        // Serilog adds the date to the file name for each day; each file is capped at 20 MB and
        // only the newest seven are kept.
        Log.Logger = new LoggerConfiguration().MinimumLevel.Information().WriteTo
            .File(logs, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 20 * 1024 * 1024, retainedFileCountLimit: 7)
            .CreateLogger();
        DispatcherUnhandledException += (_, ex) =>
        {
            Log.Error(ex.Exception, "unhandled UI exception");
            _vm?.Say(Strings.Error + ex.Exception.Message, true);
            // Marking the exception handled keeps the app running after it is logged and, once the
            // view model exists, shown to the user.
            ex.Handled = true;
        };

        var engine = EngineContext.Current;
        // Non-customer runs skip Initialize altogether.
        if (engine.IsCustomer && !await Initialize(engine, e.Args))
        {
            Shutdown();
            return;
        }

        _vm = new ViewModels.MainViewModel();
        var window = new MainWindow { DataContext = _vm };
        MainWindow = window;

        // --screen/--client: the window takes the client size of that screen.
        var emulated = Screenshots.ParseScreen(FindArgValue("--screen"), FindArgValue("--client"));
        // Emulated-screen runs never write settings, use the default layout, hide the player and
        // size the window to that screen's client area.
        if (emulated is { } screen)
        {
            _vm.Settings.ReadOnly = true;
            _vm.Settings.UseDefaultLayout();
            window.ReviewPanel.NoPlayer = true;
            var (width, height) = Screenshots.ClientSize(screen);
            WindowPlacement.AttachEmulated(window, width, height);
        }
        else
        {
            // Help and self-test runs leave the settings untouched.
            if (FindArgValue("--help") is not null || FindArgValue("--selftest") is not null)
                _vm.Settings.ReadOnly = true;
            WindowPlacement.Attach(window, _vm.Settings);
        }
        window.Show();

        if (engine.IsCustomer)
        {
            _vm.StartLicense();
            _vm.RigEditorWanted += (channel, _, sha1, src) =>
                WebWindow.ShowRigEditor(window, channel, sha1, src, () => _vm.Channels.Reload());
            _vm.Steps.Reload();
            _vm.TabIndex = 0;
            // BeginAsync is not awaited, so startup carries on while it runs.
            _vm.Start.BeginAsync();

            // Fire-and-forget download tied to AppClosing; a failure is only logged, from a
            // thread-pool continuation.
            _ = new SetupPlan(engine).FetchBigModelAsync(_vm.AppClosing)
                .ContinueWith(t =>
                {
                    if (t.Exception is { } error) Log.Warning(error, "big model download failed");
                }, TaskScheduler.Default);
        }

        if (FindArgValue("--selftest") is { } target)
        {
            // The value after --selftest is the target, and the one after that, when present,
            // replaces Strings.Screenshots: for "--selftest", "a", "b" the target is "a" and the
            // second argument is "b".
            var code = await SelfTest.RunAsync(
                _vm, window, target, e.Args.SkipWhile(arg => arg != "--selftest").Skip(2).FirstOrDefault() ?? Strings.Screenshots);
            // The self-test's result becomes the process exit code.
            Shutdown(code);
            return;
        }

        // The New command starts with no episode open; otherwise --open loads an existing folder,
        // and a missing folder leaves nothing open instead of falling back to the last episode.
        if (!e.Args.Contains(nameof(RemoteCommand.New)))
        {
            if (FindArgValue("--open") is { } arg)
            {
                if (Directory.Exists(arg)) _vm.Open(arg);
            }
            else
            {
                _vm.OpenLast();
            }
        }

        // Sets tab 0 again after the open step above.
        if (engine.IsCustomer)
            _vm.TabIndex = 0;

        if (FindArgValue("--help") is { } topic)
        {
            // The finally block ends help runs even when a screenshot pass throws.
            try { if (emulated is { } place) await Screenshots.RunSizedAsync(window, _vm, topic, place);
                  else await Screenshots.RunAsync(window, _vm, topic); }
            finally { Shutdown(); }
        }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _vm?.Dispose();
        FfmpegProcess.KillAll();
        // The log is flushed last so entries written during the cleanup above still reach the
        // file.
        Log.CloseAndFlush();
        base.OnExit(e);
    }
}
