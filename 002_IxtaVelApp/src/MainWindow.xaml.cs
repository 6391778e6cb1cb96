/*
 * Code-behind for the main window, which reacts to the view model once one is set as DataContext.
 * When the assistant row expands it is sized and the terminal gets focus; when it collapses its
 * height is saved. Attention events flash the taskbar entry, and closing asks first while the
 * assistant is running. Clicks map to help pages and the new-episode flow, and size changes go to
 * the layout model.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using SelviVan.Engine;
using IxtaVel.App.ViewModels;
using IxtaVel.App.Views;
using Wpf.Ui.Controls;
using MessageBox = Wpf.Ui.Controls.MessageBox;

namespace IxtaVel.App;

public partial class MainWindow : FluentWindow
{
    /// <summary>
    /// FlashWindowEx flags, combined in FlashUntilActive: flash caption and taskbar button until
    /// the window reaches the foreground.
    /// </summary>
    private const uint FlashAll = 3;
    private const uint FlashTimerNoForeground = 12;

    /// <summary>
    /// Set once the user agrees to close, so the repeated Close call passes onClosing.
    /// </summary>
    private bool _closeConfirmed;
    /// <summary>
    /// Last absolute height of the assistant row, reused on the next expand; zero until the row has
    /// been collapsed from an absolute height.
    /// </summary>
    private double _claudeHeight;

    public MainWindow()
    {
        InitializeComponent();
        // Handlers attach when DataContext becomes a MainViewModel, because the view model is
        // assigned after construction.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is not MainViewModel vm) return;
            vm.Claude.PropertyChanged += Claude_Changed;
            vm.Claude.Attention += FlashUntilActive;
            vm.Attention += FlashUntilActive;
        };
        Closing += onClosing;
    }

    // Solange Claude arbeitet, fragt das Schließen erst nach.
    private void onClosing(object? sender, CancelEventArgs e)
    {
        if (_closeConfirmed || DataContext is not MainViewModel { Claude.Running: true } vm) return;
        // Closing can't await, so the close is cancelled and the question runs afterwards on the
        // dispatcher; only the primary button closes again.
        e.Cancel = true;
        Dispatcher.BeginInvoke(new Func<Task>(async () =>
        {
            var answer = await new MessageBox
            {
                Title = Strings.ClaudeCloseTitle,
                Content = Strings.ClaudeCloseText,
                PrimaryButtonText = Strings.ClaudeCloseYes,
                CloseButtonText = Strings.ClaudeCloseKeep
            }.ShowDialogAsync();
            if (answer == Wpf.Ui.Controls.MessageBoxResult.Primary)
            {
                vm.Claude.Shutdown();
                _closeConfirmed = true;
                Close();
            }
        }));
    }

    [DllImport("user32.dll")] private static extern bool FlashWindowEx(ref FlashInfo pwfi);

    private void Claude_Changed(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(IxtaVel.App.ViewModels.ClaudeViewModel.Expanded) || sender is not IxtaVel.App.ViewModels.ClaudeViewModel claude) return;
        if (claude.Expanded)
        {
            // Example: space 940 with no saved height gives wanted = max(260, 376) = 376 under a
            // cap of max(200, 760), so 376; space 300 gives wanted 260, but the cap max(200, 120)
            // = 200 wins.
            var space = RootGrid.ActualHeight - Header.ActualHeight;
            var wanted  = _claudeHeight > 0 ? _claudeHeight : Math.Max(260, space * 0.4);
            ClaudeRow.Height = new GridLength(Math.Min(wanted, Math.Max(200, space - 180)));
            // Nach dem Layout: das Terminal fokussieren.
            Dispatcher.BeginInvoke(new Action(() => AssistantPanel.FocusTerminal()),
                System.Windows.Threading.DispatcherPriority.Background);
        }
        else
        {
            // Only an absolute height is remembered, so Auto never overwrites the saved value.
            if (ClaudeRow.Height.IsAbsolute) _claudeHeight = ClaudeRow.Height.Value;
            ClaudeRow.Height = GridLength.Auto;
        }
    }

    // Blinkt, bis das Fenster wieder im Vordergrund ist.
    private void FlashUntilActive()
    {
        // An active window isn't flashed, and a minimized one is restored first.
        if (IsActive) return;
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        // Size must carry the struct's byte size, as the Win32 call requires.
        var info = new FlashInfo
        {
            Size = (uint)Marshal.SizeOf<FlashInfo>(),
            Handle = new System.Windows.Interop.WindowInteropHelper(this).Handle,
            Flags = FlashAll | FlashTimerNoForeground,
            Count = 5
        };
        FlashWindowEx(ref info);
    }

    // Öffnet die Hilfe zum aktiven Tab.
    private void help_Click(object sender, RoutedEventArgs e) =>
        WebWindow.ShowHelp(this, ((DataContext as MainViewModel)?.TabIndex) switch
        {
            1 => "player", 2 => "mostly", 3 => "rerender", 4 => "autorun",
            5 => "queue", 6 => "issues", 7 => "guide", _ => "intro"
        });

    /// <summary>
    /// Customer installs use the new-episode flow on the Start tab; others get a modal wizard, and
    /// the episode list reloads whatever its result.
    /// </summary>
    private void newEpisode_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MainViewModel vm) return;
        if (vm.IsCustomer)
        {
            vm.TabIndex = 0;
            vm.Start.GoNewEpisode();
            return;
        }
        var wizard = new NewEpisodeWindow(vm.RenderDir) { Owner = this };
        wizard.ShowDialog();
        vm.LoadEpisodes();
    }

    /// <summary>
    /// Forwards every size change to the layout model, and does nothing while DataContext is not a
    /// MainViewModel.
    /// </summary>
    private void onSizeChanged(object sender, SizeChangedEventArgs e)
        => (DataContext as MainViewModel)?.Layout.WindowSized(e.NewSize.Width, e.NewSize.Height);

    /// <summary>
    /// Fields follow the order of the Win32 FLASHWINFO structure; Timeout stays zero, which selects
    /// the system's default blink rate.
    /// </summary>
    private struct FlashInfo
    {
        public uint Size;
        public nint Handle;
        public uint Flags;
        public uint Count;
        public uint Timeout;
    }
}
