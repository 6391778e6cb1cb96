/*
 * Runs a terminal page in WebView2 and moves text between it and the Claude view model. Output
 * chunks from the view model are buffered under a lock, and a 30 ms UI timer posts them to the
 * page as one JSON message, but only after the page has reported ready. That ready message swaps
 * the buffer for the view model's full replay. Messages from the page carry input, resize, paste,
 * copy and link requests.
 */
using AppText = IxtaVel.App.Resources.AppText;

namespace IxtaVel.App.Views;

public partial class ClaudeTerminal : System.Windows.Controls.UserControl {

	private const string TerminalHost = "ixtavel-term.local";
	/// <summary>
	/// Output not yet posted to the page, shared between AppendOutput and the UI thread.
	/// </summary>
	private readonly System.Text.StringBuilder pendingOutput = new();
	private readonly object outputLock = new();
	/// <summary>
	/// Batching chunks over 30 ms sends one message per tick rather than one per chunk.
	/// </summary>
	private readonly System.Windows.Threading.DispatcherTimer flushTimer = new() { Interval = System.TimeSpan.FromMilliseconds(30) };
	private IxtaVel.App.ViewModels.ClaudeViewModel viewModel;
	/// <summary>
	/// Set by the page's ready message and never cleared, so output is held until the page can
	/// receive it.
	/// </summary>
	private bool terminalReady;

	public ClaudeTerminal() {
		InitializeComponent();
		webView.DefaultBackgroundColor = ToDrawing((System.Windows.Media.Color)FindResource(AppText.DF()));
		flushTimer.Tick += this.OnFlushTick;
		Loaded += this.OnLoaded;
	}
	private async void OnLoaded(object sender, System.Windows.RoutedEventArgs e) => await InitializeWebViewAsync();
	private async System.Threading.Tasks.Task InitializeWebViewAsync() {
		if (viewModel is not null) return;
		viewModel = (DataContext as IxtaVel.App.ViewModels.MainViewModel)?.Claude;
		if (viewModel is null) return;
		viewModel.TerminalOutput += this.AppendOutput; viewModel.TerminalReset += this.OnTerminalReset;
		try {
			string folder = System.IO.Path.Combine(System.AppContext.BaseDirectory, AppText.LU(), AppText.Lu());
			// A missing page file is turned into FileNotFoundException so it is handled by the
			// same catch as browser failures.
			if (!System.IO.File.Exists(System.IO.Path.Combine(folder, AppText.LV()))) { throw new System.IO.FileNotFoundException(AppText.Lv(), folder); }
			var environment = await IxtaVel.App.Services.WebEnvironment.GetAsync();
			await webView.EnsureCoreWebView2Async(environment);
			var core = webView.CoreWebView2;
			// Serves the local folder under a virtual host name, with Deny as the cross-origin
			// access setting.
			core.SetVirtualHostNameToFolderMapping(AppText.LW(), folder, Microsoft.Web.WebView2.Core.CoreWebView2HostResourceAccessKind.Deny);
			core.Settings.AreDefaultContextMenusEnabled = false; core.Settings.AreDevToolsEnabled = false; core.Settings.IsStatusBarEnabled = false;
			core.WebMessageReceived += this.OnWebMessageReceived;
			core.NavigationStarting += static delegate (object _, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e) {
				if (!e.Uri.StartsWith(AppText.Lt(), System.StringComparison.OrdinalIgnoreCase)) e.Cancel = true;
			};
			core.NewWindowRequested += static delegate (object _, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e) { e.Handled = true; if (e.Uri.StartsWith(AppText.DL(), System.StringComparison.OrdinalIgnoreCase)) SelviVan.Processes.WebLink.Open(e.Uri); };
			core.Navigate(AppText.Lw());
			// The timer starts only after setup succeeds; a failed setup marks the view model's
			// TerminalBroken instead.
			flushTimer.Start();
		}
		catch (System.Exception e) when (e is System.IO.FileNotFoundException or Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException or System.InvalidOperationException or System.Runtime.InteropServices.COMException or System.UnauthorizedAccessException) {
			Serilog.Log.Warning(e, AppText.LX()); viewModel.TerminalBroken = true;
		}
	}
	/// <summary>
	/// Touches only the buffer, under the lock, so it can be called from any thread.
	/// </summary>
	private void AppendOutput(string chunk) { lock (outputLock) pendingOutput.Append(chunk); }
	private void OnFlushTick(object _, System.EventArgs e) => FlushOutput();
	private void FlushOutput() {
		if (terminalReady is false) return;
		string text;
		// The buffer is copied and cleared inside the lock, and posting happens outside it, so
		// chunks that arrive during the post wait for the next tick.
		lock (outputLock) { if (pendingOutput.Length == 0) return; text = pendingOutput.ToString(); pendingOutput.Clear(); }
		Post(new System.Text.Json.Nodes.JsonObject { [AppText.Df()] = AppText.DG(), [AppText.Dg()] = text });
	}
	private void Post(System.Text.Json.Nodes.JsonObject message) {
		if (webView.CoreWebView2 is null) return;
		// If posting fails the error is ignored and the already-cleared text is not sent again.
		try { webView.CoreWebView2.PostWebMessageAsJson(message.ToJsonString()); } catch (System.Exception e) when (e is System.InvalidOperationException or System.Runtime.InteropServices.COMException) { }
	}
	private void OnWebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e) {
		System.Text.Json.Nodes.JsonObject message;
		// Malformed JSON is ignored, and JSON that is not an object becomes null and is dropped
		// below.
		try { message = System.Text.Json.Nodes.JsonNode.Parse(e.WebMessageAsJson) as System.Text.Json.Nodes.JsonObject; }
		catch (System.Text.Json.JsonException) { return; }
		if (message is null || viewModel is null) return;
		string type = message[AppText.Df()]?.GetValue<string>();
		if (type == AppText.DH()) { terminalReady = true;
			// Replacing the buffer with Replay gives the fresh page the whole history rather than
			// only the chunks that arrived before it was ready.
			lock (outputLock) { pendingOutput.Clear(); pendingOutput.Append(viewModel.Replay()); }
			ApplyResize(message); }
		else if (type == AppText.Dh()) viewModel.Input(message[AppText.Dg()]?.GetValue<string>() ?? AppText.DK());
		else if (type == AppText.DI()) ApplyResize(message);
		else if (type == AppText.Di()) viewModel.PasteCommand.Execute(null);
		else if (type == AppText.DJ()) { string text = message[AppText.Dg()]?.GetValue<string>(); if (string.IsNullOrEmpty(text) is false) System.Windows.Clipboard.SetText(text); }
		else if (type == AppText.Dj()) { string url = message[AppText.Dk()]?.GetValue<string>(); if (url is not null && url.StartsWith(AppText.DL(), System.StringComparison.OrdinalIgnoreCase)) SelviVan.Processes.WebLink.Open(url); }
	}
	private void ApplyResize(System.Text.Json.Nodes.JsonObject message) {
		// A missing size becomes 0 and is ignored; for example, 120 columns with no rows does not
		// resize.
		int columns = message[AppText.Dl()]?.GetValue<int>() ?? 0, rows = message[AppText.DM()]?.GetValue<int>() ?? 0;
		if (columns > 0 && rows > 0) viewModel?.Resize(columns, rows);
	}
	/// <summary>
	/// WebView2 needs a System.Drawing color, so each channel is copied: A=128, R=255, G=0, B=0
	/// stays the same.
	/// </summary>
	public static System.Drawing.Color ToDrawing(System.Windows.Media.Color color) => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
	/// <summary>
	/// Focusing the WPF control alone does not reach the page, so a focus message is posted too.
	/// </summary>
	public void FocusTerminal() { webView.Focus(); Post(new System.Text.Json.Nodes.JsonObject { [AppText.Df()] = AppText.Dm() }); }
	/// <summary>
	/// BeginInvoke queues the reset on the UI thread, where WebView2 calls must run.
	/// </summary>
	private void OnTerminalReset() => base.Dispatcher.BeginInvoke((System.Action)ResetTerminal);
	private void ResetTerminal() {
		// Dropping buffered output stops text from before the reset from being written after it.
		lock (outputLock) { pendingOutput.Clear(); }
		Post(new System.Text.Json.Nodes.JsonObject { [AppText.Df()] = AppText.Dn() });
	}
}
