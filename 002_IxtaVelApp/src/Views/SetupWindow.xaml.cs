/*
 * Runs first-time setup as a dialog. The constructor builds one SetupRow per plan step, shows the
 * machine check and enables Start only after consent. Begin runs every unfinished step except
 * SetupPlan.Claude, one at a time, through SetupPlan.RunAsync, and turns each step's reported
 * fraction into weighted overall progress. Cancel and the retry command share the cancellation
 * source. The retrying flag tells a retry apart from a plain cancel.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using IxtaVel.App.Resources;
using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Processes;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Wpf.Ui.Controls;

namespace IxtaVel.App.Views;

public partial class SetupWindow : FluentWindow
{
    private readonly SetupPlan setupPlan;
    private readonly List<SetupRow> rows;
    /// <summary>
    /// Each Begin run creates a new source, so Cancel and retry affect only the current run.
    /// </summary>
    private CancellationTokenSource? cancellation;
    private bool retrying;

    public SetupWindow(SetupPlan plan)
    {
        InitializeComponent();
        var workArea = System.Windows.SystemParameters.WorkArea;
        (double w, double h) = WindowGeometry.Dialog(workArea.Width, workArea.Height, 820, 0.9);

        Width = w;
        MaxHeight = h;
        // retrying is set before cancelling so Begin's OperationCanceledException handler restarts
        // instead of stopping.
        Progress.RetryCommand = new RelayCommand(() =>
        {
            retrying = true;
            cancellation?.Cancel();
        });
        setupPlan = plan;
        // The SetupPlan.Claude row never takes Done from the plan. RefreshClaudeAsync sets it from
        // ClaudeDesk instead.
        rows = [.. plan.Steps.Select(step => new SetupRow
        {
            Key = step.Key,
            Name = step.Ten,
            Text = step.GhiChu,
            Done = plan.StepDone(step.Key) && step.Key != SetupPlan.Claude,
        })];

        StepList.ItemsSource = rows;
        FolderText.Text = EngineContext.Current.UserDir;
        Check();
        ConsentCard.ConsentChanged += Recalc;
        Recalc();
        // The call is not awaited. ConfigureAwait(true) resumes on the UI thread, so updating the
        // row there is allowed.
        _ = RefreshClaudeAsync();
    }
    private void Recalc()
    {
        StartButton.IsEnabled = ConsentCard.Consented;
    }

    private void Check()
    {
        MachineCheck check = setupPlan.Check();

        StatusText.Text = $"{check.RamGb:0.#} GB RAM · {check.FreeGb:0.#} GB free · {check.Cores} cores · ~{check.EstimateMinutes:0.#} min";
        WarningText.Text = check.Warning ?? "";
    }

    private async Task RefreshClaudeAsync()
    {
        // First throws if the plan has no SetupPlan.Claude step.
        SetupRow claude = rows.First(row => row.Key == SetupPlan.Claude);

        (string state, string detail) = await ClaudeDesk.StatusAsync().ConfigureAwait(true);

        claude.Done = state == AppText.DH();
        claude.Text = state == AppText.DH() ? "Đã đăng nhập và xác minh." : detail == AppText.jn() ? "Đã cài, còn tiếp đăng nhập." : "Chưa cài.";
    }

    /// <summary>
    /// These weights add up to 1.0. Keys not listed here count as 0.10 in DoneWeight and in
    /// progress.
    /// </summary>
    private static readonly Dictionary<string, double> StepWeights = new()
    {
        [SetupPlan.Probe] = 0.05,
        [SetupPlan.Ollama] = 0.25,
        [SetupPlan.Embed] = 0.30,
        [SetupPlan.Rerank] = 0.10,
        [SetupPlan.Llm] = 0.30,
    };

    private void Browse(object sender, RoutedEventArgs e)
    {
        var open = new OpenFolderDialog
        {
            Title = "Chọn thư mục gốc",
            InitialDirectory = EngineContext.Current.UserDir,
        };

        if (open.ShowDialog(this) != true)
        {
            return;
        }

        // The folder text is read back from EngineContext after saving. The machine check then
        // runs again.
        EngineContext.Current.SaveUserDir(open.FolderName);
        FolderText.Text = EngineContext.Current.UserDir;
        Check();
    }

    private void Cancel(object sender, RoutedEventArgs e) 
        => cancellation?.Cancel();

    /// <summary>
    /// Example: with Probe and Ollama done, this returns 0.05 + 0.25 = 0.30.
    /// </summary>
    private double DoneWeight()
        => rows.Where(row => row.Done && row.Key != SetupPlan.Claude).Sum(row => StepWeights.GetValueOrDefault(row.Key, .10));

    private async void Begin(object sender, RoutedEventArgs e)
    {
        // The SetupPlan.Claude row is not needed to finish, so the dialog closes with success once
        // the other steps are done.
        if (rows.Where(row => row.Key != SetupPlan.Claude).All(row => row.Done))
        {
            DialogResult = true;
            Close();

            return;
        }

        StartButton.IsEnabled = false;
        CancelButton.IsEnabled = true;
        cancellation = new CancellationTokenSource();
        retrying = false;
        bool restarted = false;
        Progress.Title = "Đang cài…";
        Progress.Value = DoneWeight();
        Progress.Detail = "";
        Progress.Visibility = Visibility.Visible;
        Progress.IsRunning = true;

        try
        {
            foreach (SetupRow row in rows.Where(row => !row.Done && row.Key != SetupPlan.Claude))
            {
                row.Running = true;

                // The step's share is added on top of this snapshot. Example: with 0.30 done and
                // Embed at fraction 0.5, progress is 0.30 + 0.30 × 0.5 = 0.45.
                double beforeStep = DoneWeight();
                // Progress<T> is created on the UI thread, so this callback runs there and can
                // touch controls.
                var progress = new Progress<SetupProgress>(p =>
                {
                    row.Fraction = p.Fraction;

                    // Matches speeds such as "12.5 MB/s" or "3,2 GB/s". Speed lines go to Detail,
                    // other non-empty text replaces the row note, and empty text changes neither.
                    Match m = Regex.Match(p.Text, @"(\d+(?:[.,]\d+)?)\s*(GB|MB|kB|B)/s");

                    if (m.Success)
                    {
                        Progress.Detail = $"đang tải · {m.Groups[1].Value} {m.Groups[2].Value}/s";
                    }
                    else if (p.Text.Length > 0)
                    {
                        row.Text = p.Text;
                    }

                    Progress.Title = p.Text.StartsWith(AppText.DownloadPrefix(), StringComparison.Ordinal)
                                        ? AppText.DownloadTitle()
                        : p.Text.StartsWith(AppText.StagePrefix(), StringComparison.Ordinal)
                            ? AppText.StageTitle() : "Đang cài…";

                    // The count subtracts one for the SetupPlan.Claude row, which this loop skips.
                    // The index comes from the full list.
                    Progress.StepText = $"{row.Name} · {rows.IndexOf(row) + 1}/{rows.Count - 1}";
                    Progress.Value = beforeStep + StepWeights.GetValueOrDefault(row.Key, .10) * Math.Clamp(p.Fraction, 0, 1);
                });

                Progress.StepText = $"{row.Name} · {rows.IndexOf(row) + 1}/{rows.Count - 1}";

                // An exception ends the loop. Rows already marked Done stay done, so a later run
                // resumes at the first unfinished step.
                await setupPlan.RunAsync(row.Key, progress, cancellation!.Token).ConfigureAwait(true);

                row.Running = false;
                row.Done = true;
                row.Text = "Đã sẵn sàng.";
                Progress.Value = DoneWeight();
                Progress.Detail = "";
            }

            Progress.Title = "Sẵn sàng.";
            Progress.StepText = "";
            StartButton.Content = "Mở Ixtavel";

            await RefreshClaudeAsync().ConfigureAwait(true);
        }
        catch (OperationCanceledException)
        {
            // A plain cancel only relabels the button. A retry clears Running flags and re-enters
            // Begin without awaiting it.
            StartButton.Content = "Thử lại";

            if (retrying)
            {
                foreach (SetupRow row in rows)
                {
                    row.Running = false;
                }

                Progress.IsRunning = false;
                CancelButton.IsEnabled = false;
                restarted = true;
                // The new Begin runs up to its first await at once and turns CancelButton back on.
                Begin(sender, e);
            }
        }
        catch (Exception exception) 
        when (exception is InvalidOperationException or IOException or HttpRequestException)
        {
            // The row whose step threw still has Running set, so the message lands on it.
            SetupRow? running = rows.FirstOrDefault(row => row.Running);
            if (running is not null)
            {
                running.Text = FriendlyErrors.Explain(exception);
            }

            StartButton.Content = "Thử lại";
        }
        finally
        {
            // This skips cleanup only when a restarted run is active, since CancelButton stays off
            // if the restart closed the dialog at once.
            if (!restarted || !CancelButton.IsEnabled)
            {
                foreach (SetupRow row in rows)
                {
                    row.Running = false;
                }

                Progress.IsRunning = false;
                Recalc();
                CancelButton.IsEnabled = false;
            }
        }
    }

    /// <summary>
    /// Opens the download page in the browser.
    /// </summary>
    private void Open(object sender, RoutedEventArgs e) 
        => WebLink.Open("https://claude.com/download");
}
