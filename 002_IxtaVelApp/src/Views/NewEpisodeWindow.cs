using System.Windows;
using System.Windows.Controls;
using IxtaVel.App.Services;
using Microsoft.Win32;
using SelviVan.Store;
using Serilog;
using Wpf.Ui.Controls;
using WpfButton = Wpf.Ui.Controls.Button;

namespace IxtaVel.App.Views;

/// <summary>
/// The developer's new-episode dialog: a slug, a script and a voice file go to
/// <see cref="NewEpisode.RunAsync"/>, whose output lines are shown as it runs. The dialog result is
/// true once the episode is made; closing the window cancels the run.
/// </summary>
public sealed class NewEpisodeWindow : FluentWindow
{
    private readonly string renderDir;
    private readonly System.Windows.Controls.TextBox slugBox = new() { Margin = new Thickness(0, 0, 0, 8) };
    private readonly System.Windows.Controls.TextBlock scriptText = new() { TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly System.Windows.Controls.TextBlock voiceText = new() { TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly System.Windows.Controls.TextBox logBox = new()
    {
        IsReadOnly = true,
        Height = 220,
        TextWrapping = TextWrapping.Wrap,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        Margin = new Thickness(0, 8, 0, 8),
    };
    private readonly WpfButton createButton = new() { Content = "Tạo tập", IsEnabled = false };
    private CancellationTokenSource? cancellation;
    private string? script;
    private string? voice;

    public NewEpisodeWindow(string renderDir)
    {
        this.renderDir = renderDir;
        Title = "Tập mới";
        Width = 640;
        SizeToContent = SizeToContent.Height;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        var pickScript = new WpfButton { Content = "Kịch bản…", Margin = new Thickness(0, 0, 8, 0) };
        pickScript.Click += (_, _) => Pick(ref script, scriptText, Strings.ScriptFilter);
        var pickVoice = new WpfButton { Content = "Giọng đọc…", Margin = new Thickness(0, 0, 8, 0) };
        pickVoice.Click += (_, _) => Pick(ref voice, voiceText, Strings.VideoAudioFilter);
        slugBox.TextChanged += (_, _) => Recalc();
        createButton.Click += async (_, _) => await CreateAsync();
        Closing += (_, _) => cancellation?.Cancel();

        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new System.Windows.Controls.TextBlock { Text = "Slug (a-z, 0-9, -)" });
        panel.Children.Add(slugBox);
        panel.Children.Add(Row(pickScript, scriptText));
        panel.Children.Add(Row(pickVoice, voiceText));
        panel.Children.Add(logBox);
        panel.Children.Add(createButton);
        Content = panel;
    }

    private static DockPanel Row(UIElement button, UIElement text)
    {
        var row = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
        DockPanel.SetDock(button, Dock.Left);
        row.Children.Add(button);
        row.Children.Add(text);
        return row;
    }

    private void Pick(ref string? file, System.Windows.Controls.TextBlock shown, string filter)
    {
        var open = new OpenFileDialog { Filter = filter };
        if (open.ShowDialog(this) != true) return;
        file = open.FileName;
        shown.Text = file;
        Recalc();
    }

    private void Recalc()
        => createButton.IsEnabled = cancellation is null && slugBox.Text.Trim().Length > 0 && script is not null && voice is not null;

    private async Task CreateAsync()
    {
        cancellation = new CancellationTokenSource();
        Recalc();
        logBox.Clear();
        var lines = new Progress<string>(line => logBox.AppendText(line + Environment.NewLine));
        try
        {
            await NewEpisode.RunAsync(renderDir, slugBox.Text.Trim(), script!, voice!, ((IProgress<string>)lines).Report, cancellation.Token);
            DialogResult = true;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error) when (error is InvalidOperationException or IOException or ArgumentException or InvalidDataException)
        {
            Log.Error(error, "new episode failed");
            logBox.AppendText(FriendlyErrors.Explain(error) + Environment.NewLine);
        }
        finally
        {
            cancellation = null;
            if (IsLoaded) Recalc();
        }
    }
}
