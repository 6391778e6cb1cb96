/*
 * Shows the Claude view model's overlay HTML in an embedded WebView2. On load it takes the Claude
 * view model from a MainViewModel DataContext, listens for its property changes and prepares the
 * browser with the shared web environment and navigation filters. UpdateOverlay pushes HTML only
 * after that setup succeeds, and only when the HTML differs from what it last showed.
 */
using AppText = IxtaVel.App.Resources.AppText;

namespace IxtaVel.App.Views;

public partial class ClaudeOverlayView : System.Windows.Controls.UserControl {
	private IxtaVel.App.ViewModels.ClaudeViewModel viewModel;
	private bool webViewReady; private string shownHtml;

	public ClaudeOverlayView() {
		InitializeComponent();
		webView.DefaultBackgroundColor = ClaudeTerminal.ToDrawing((System.Windows.Media.Color)FindResource(AppText.Dd()));
		Loaded += OnLoaded;
	}
	private async void OnLoaded(object sender, System.Windows.RoutedEventArgs e) => await InitializeWebViewAsync();
	private async System.Threading.Tasks.Task InitializeWebViewAsync() {
		// Once a view model is attached, later Loaded events return here so handlers are not
		// subscribed twice; if no MainViewModel was found, the field stays null and the next load
		// retries.
		if (viewModel is not null) return;
		viewModel = (DataContext as IxtaVel.App.ViewModels.MainViewModel)?.Claude;
		if (viewModel is null) return;
		viewModel.PropertyChanged += OnViewModelPropertyChanged;
		try {
			var environment = await IxtaVel.App.Services.WebEnvironment.GetAsync();
			await webView.EnsureCoreWebView2Async(environment);
			var coreWebView2 = webView.CoreWebView2;
			coreWebView2.Settings.AreDevToolsEnabled = false; coreWebView2.Settings.IsStatusBarEnabled = false;
			coreWebView2.NavigationStarting += static delegate (object _, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e) {
				// Navigation is kept only for URIs with the LS prefix or exactly equal to Ls;
				// others are cancelled, and those with the DL prefix are opened outside the app.
				if (!e.Uri.StartsWith(AppText.LS(), System.StringComparison.OrdinalIgnoreCase) && e.Uri != AppText.Ls()) { e.Cancel = true; if (e.Uri.StartsWith(AppText.DL(), System.StringComparison.OrdinalIgnoreCase)) SelviVan.Processes.WebLink.Open(e.Uri); }
			};
			coreWebView2.NewWindowRequested += static delegate (object _, Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs e) { e.Handled = true; if (e.Uri.StartsWith(AppText.DL(), System.StringComparison.OrdinalIgnoreCase)) SelviVan.Processes.WebLink.Open(e.Uri); };
			// Setting the flag before calling UpdateOverlay shows any overlay that was set while
			// the browser was still starting.
			webViewReady = true; UpdateOverlay();
		}
		catch (System.Exception e) when (e is Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException or System.InvalidOperationException or System.Runtime.InteropServices.COMException) {
			// On failure webViewReady stays false, so UpdateOverlay never navigates.
			Serilog.Log.Warning(e, AppText.LT());
		}
	}
	private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{ string name = e.PropertyName; if (name == AppText.aL() || name == AppText.ah()) UpdateOverlay(); }
	private void UpdateOverlay() {
		// Comparing with shownHtml skips reloading the page when the same HTML is reported again.
		if (webViewReady && viewModel is not null && viewModel.Overlay != default && viewModel.OverlayHtml != shownHtml) { shownHtml = viewModel.OverlayHtml; webView.CoreWebView2.NavigateToString(viewModel.OverlayHtml); }
	}
}
