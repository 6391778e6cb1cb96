using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using IxtaVel.App.Services;
using IxtaVel.App.ViewModels;
using SelviVan.Engine;
using SelviVan.Inbox;
using SelviVan.Plan;
using Microsoft.Web.WebView2.Core;
using Serilog;

namespace IxtaVel.App.Views;

public partial class ReviewView : UserControl
{
    const string VirtualHost = "render.ixtavel";

    MainViewModel? _vm;
    bool _wired;

    public bool NoPlayer { get; set; }   // when set, the web player is never initialized

    public ReviewView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => Bind(DataContext as MainViewModel);
        Loaded += async (_, _) => await InitWebAsync();
        // Init also runs on becoming visible, because a view that loads while hidden returns early
        // in InitWebAsync.
        IsVisibleChanged += async (_, _) => await InitWebAsync();   // cold activation still triggers init
    }

    void Bind(MainViewModel? vm)
    {
        // The previous view model is unsubscribed, so a DataContext swap does not leave two
        // listeners.
        if (_vm != null) _vm.PropertyChanged -= VmChanged;
        _vm = vm;
        if (vm == null) return;
        vm.PropertyChanged += VmChanged;
        // The view model reaches the player and crop tool only through these delegates.
        vm.PostToPlayer = PostToPlayer;
        vm.CaptureCrop = CropPictureAsync;
    }

    void VmChanged(object? s, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.CurrentScene) && _vm?.CurrentScene is { } row)
            SceneList.ScrollIntoView(row);
    }

    /// <summary>
    /// Per-tab review URL (customer only): the active channel's theme overrides ride along as a query parameter.
    /// </summary>
    string ReviewUrl()
    {
        var ctx = EngineContext.Current;
        var server = EngineHost.Server(_vm!.RenderDir);
        var channel = ActiveChannel.Get(ctx);
        var overridesJson = channel == null ? "{}" : Theme.Overrides(channel).ToJsonString();
        // The server's URL already has a query (its secret), so overrides is a second parameter;
        // the JSON is escaped so braces and quotes survive as one value. Without a channel it sends "{}".
        return server.ReviewUrl + "&overrides=" + Uri.EscapeDataString(overridesJson);
    }

    async Task InitWebAsync()
    {
        // _wired is set before the first await, so Loaded and IsVisibleChanged firing together
        // start only one init. It stays set even if init fails, so a failed player is never
        // retried.
        if (_wired || _vm == null || NoPlayer || !IsVisible) return;
        // This returns before _wired is set, so a later Loaded or visibility change tries again
        // once the secret exists.
        if (EngineContext.Current.IsCustomer && !EngineHost.HasSecret) return;   // the customer key arrives with the first plan
        _wired = true;
        try
        {
            _vm.ChannelChanged += ReNavigate;
            var fixedDir = Path.Combine(_vm.RenderDir, "player", "review.dist");
            // Dev mode needs the written player folder. Customer mode is served by the engine and
            // skips this check.
            if (!EngineContext.Current.IsCustomer && !File.Exists(Path.Combine(fixedDir, "index.html")))
                throw new FileNotFoundException("fixed web missing at " + fixedDir + " — enable Write fixed web");
            Directory.CreateDirectory(AppSettings.Dir);
            var env = await WebEnvironment.GetAsync();
            await WebView.EnsureCoreWebView2Async(env);
            var core = WebView.CoreWebView2;
            // The folder mapping exists only in dev mode, where the player is loaded from
            // RenderDir.
            if (!EngineContext.Current.IsCustomer)
                core.SetVirtualHostNameToFolderMapping(VirtualHost, _vm.RenderDir, CoreWebView2HostResourceAccessKind.Allow);
            core.Settings.AreDevToolsEnabled = !EngineContext.Current.IsCustomer; // plain viewers don't poke DevTools
            core.Settings.AreDefaultContextMenusEnabled = false;
            core.Settings.IsZoomControlEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            core.WebMessageReceived += OnIncomingMessage;

            // Player console entries and uncaught exceptions reach the host log via CDP Log.entryAdded / Runtime.exceptionThrown.
            await core.CallDevToolsProtocolMethodAsync("Log.enable", "{}");
            core.GetDevToolsProtocolEventReceiver("Log.entryAdded").DevToolsProtocolEventReceived += (_, e) =>
                Serilog.Log.Warning("player log: {Detail}", e.ParameterObjectAsJson);
            await core.CallDevToolsProtocolMethodAsync("Runtime.enable", "{}");
            core.GetDevToolsProtocolEventReceiver("Runtime.exceptionThrown").DevToolsProtocolEventReceived += (_, e) =>
                Serilog.Log.Warning("player exception: {Detail}", e.ParameterObjectAsJson);
            core.ProcessFailed += (_, e) => Serilog.Log.Error("webview2 process failed: kind={Kind} reason={Reason}", e.ProcessFailedKind, e.Reason);

            // The virtual host path matches fixedDir relative to RenderDir.
            if (EngineContext.Current.IsCustomer) core.Navigate(ReviewUrl()); else core.Navigate($"https://{VirtualHost}/player/review.dist/index.html"); // customer: engine serves the player, per-tab theme in the URL; dev: mapped folder
        }
        catch (Exception ex) when (ex is FileNotFoundException or WebView2RuntimeNotFoundException or InvalidOperationException or COMException)
        {
            Serilog.Log.Error(ex, "player init failed");
            ErrorText.Text = "Player unavailable: " + FriendlyErrors.Explain(ex);
            ErrorText.Visibility = Visibility.Visible;
        }
    }

    void ReNavigate()
    {
        var core = WebView.CoreWebView2;
        // Only customer mode needs this, because there the channel's theme overrides are part of
        // the URL. Dev navigation does not change with the channel.
        if (core != null && EngineContext.Current.IsCustomer) core.Navigate(ReviewUrl());
    }

    void OnIncomingMessage(object? s, CoreWebView2WebMessageReceivedEventArgs e)
    {
        try
        {
            // Messages whose JSON is not an object are ignored. Malformed JSON is logged and
            // dropped.
            if (JsonNode.Parse(e.WebMessageAsJson) is JsonObject msg) _vm!.OnPlayerMessage(msg);
        }
        catch (JsonException ex)
        {
            Log.Warning(ex, "player message: bad JSON");
        }
    }

    // Cues reach the sandboxed player only through its PostWebMessageAsJson ("cue" kind).
    void PostToPlayer(JsonObject msg)
    {
        // Posts made before init are dropped.
        if (WebView.CoreWebView2 == null) return;
        WebView.CoreWebView2.PostWebMessageAsJson(msg.ToJsonString(PlanJson.Options));
    }

    /// <summary>Shows a still image in place of the web player.</summary>
    public void ShowStill(string file)
    {
        var src = new BitmapImage();
        src.BeginInit();
        // OnLoad reads the file completely at EndInit, so the file is not held open afterwards.
        src.CacheOption = BitmapCacheOption.OnLoad;
        src.UriSource = new Uri(file);
        src.EndInit();
        StillImage.Source = src;
        StillImage.Visibility = Visibility.Visible;
        // The web view is collapsed, not disposed, so it keeps its state underneath the still
        // image.
        WebView.Visibility = Visibility.Collapsed;
    }

    async Task<byte[]> CaptureAsync()
    {
        await using var ms = new MemoryStream();
        await WebView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, ms);
        return ms.ToArray();
    }

    /// <summary>Full capture of the web view as PNG; null when the web view was never initialized.</summary>
    public async Task<BitmapSource?> CapturePageAsync()
    {
        // CaptureAsync assumes an initialized CoreWebView2, so this check must come first.
        if (WebView.CoreWebView2 == null) return null;   // never reviewed — nothing to capture
        return ToBitmap(await CaptureAsync());
    }

    /// <summary>Native capture — the page's own capture of the 1920×1080 design area at the player's scale.</summary>
    public async Task<BitmapSource?> CaptureNativeAsync()
    {
        // A PlayerRect scale that is zero or negative falls back to 1. For example, a scale of 2
        // clips 960×540, which is the 1920×1080 design area expressed in capture units.
        var scale = _vm!.PlayerRect.Item5 > 0 ? _vm.PlayerRect.Item5 : 1d;
        var clip = new JsonObject
        {
            ["x"] = 0,
            ["y"] = 0,
            ["width"] = 1920d / scale,
            ["height"] = 1080d / scale,
            ["scale"] = 1,
        };
        var packet = JsonNode.Parse(await WebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Page.captureScreenshot",
            new JsonObject { ["format"] = "png", ["captureBeyondViewport"] = true, ["clip"] = clip }.ToJsonString()))!;
        // If the reply has no "data" field, this decodes to zero bytes and ToBitmap gets nothing
        // to decode.
        return ToBitmap(Convert.FromBase64String(PlanDoc.Str(packet, "data") ?? ""));
    }

    /// <summary>Replays a drag across the player: move to the start, press, move through the midpoint to the end, release.</summary>
    public async Task MouseOnPictureAsync(double x0, double y0, double x1, double y1)   // fractions of the player rect
    {
        var (px, py, pw, ph, _) = _vm!.PlayerRect;

        // Moves send button "none". Press and intermediate moves report buttons=1, so the page
        // sees a held drag. Release reports buttons=0.
        async Task SendAt(string type, double x, double y) => await WebView.CoreWebView2.CallDevToolsProtocolMethodAsync("Input.dispatchMouseEvent", new JsonObject
        {
            ["type"] = type,
            ["x"] = px + x * pw,
            ["y"] = py + y * ph,
            ["button"] = type == "mouseMoved" ? "none" : "left",
            ["buttons"] = type != "mouseReleased" ? 1 : 0,
            ["clickCount"] = type != "mouseMoved" ? 1 : 0,
        }.ToJsonString());

        await SendAt("mouseMoved", x0, y0);
        await SendAt("mousePressed", x0, y0);
        // The midpoint move gives the page at least one move while the button is down before the
        // end point.
        await SendAt("mouseMoved", (x0 + x1) / 2, (y0 + y1) / 2);
        await SendAt("mouseMoved", x1, y1);
        await SendAt("mouseReleased", x1, y1);
    }

    /// <summary>The web view capture cropped to the player rect.</summary>
    public async Task<BitmapSource> CapturePictureAsync()
    {
        var page = ToBitmap(await CaptureAsync());
        var (x, y, w, h, scale) = _vm!.PlayerRect;                         // natural pixels; scale maps natural → capture
        // PlayerRect is in natural pixels and scale converts it to capture pixels. For example,
        // x=100 at scale 1.5 starts the crop at 150. Left and top are kept inside the capture.
        var left = Math.Clamp((int)Math.Round(x * scale), 0, page.PixelWidth - 1);
        var top = Math.Clamp((int)Math.Round(y * scale), 0, page.PixelHeight - 1);
        // Width and height are trimmed so the rect ends at or before the capture edge.
        // CroppedBitmap rejects rects that exceed the source.
        return new CroppedBitmap(page, new Int32Rect(left, top,            // clamped to the capture
            Math.Min((int)Math.Round(w * scale), page.PixelWidth - left), Math.Min((int)Math.Round(h * scale), page.PixelHeight - top)));
    }

    static BitmapSource ToBitmap(byte[] bytes)
    {
        using var ms = new MemoryStream(bytes);
        // OnLoad decodes fully before the stream is disposed. Freezing makes the bitmap usable
        // from other threads.
        var bmp = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
        bmp.Freeze();
        return bmp;
    }

    /// <summary>Crop-tool save: marks hidden first, the player rect captured, the region written as PNG.</summary>
    async Task<bool> CropPictureAsync(NoteRegion? region, string outPath)
    {
        // The crop tool gets false instead of an exception when there is no player.
        if (WebView.CoreWebView2 == null) return false;            // never reviewed — nothing to crop
        try
        {
            // Marks are hidden before the capture so they do not appear in the saved PNG.
            _vm!.ShowMarks(false);
            // The delay gives the page time to repaint without marks before the capture.
            await Task.Delay(120);               // let the repaint land
            var page = await CapturePictureAsync();   // the player-rect crop of the clean page
            // Marks are shown again once the capture is taken.
            _vm.ShowMarks(true);
            double x, y, w, h;                   // natural-image rect 0..1
            // The negated test also sends NaN widths down the point branch. A point at (0.5, 0.5)
            // becomes the square 0.38–0.62 on each axis.
            if (!(region!.W > 0))                // point → 24% square
            { x = region.X - 0.12; y = region.Y - 0.12; w = 0.24; h = 0.24; }
            else { x = region.X; y = region.Y; w = region.W; h = region.H; }
            // Clamping to width−2 leaves room for the 2-pixel minimum crop below.
            var px = (int)Math.Clamp(x * page.PixelWidth, 0, page.PixelWidth - 2);
            var py = (int)Math.Clamp(y * page.PixelHeight, 0, page.PixelHeight - 2);
            // the rect can never exceed the bitmap
            var cropped = new CroppedBitmap(page, new Int32Rect(px, py,
                Math.Clamp((int)(w * page.PixelWidth), 2, page.PixelWidth - px), Math.Clamp((int)(h * page.PixelHeight), 2, page.PixelHeight - py)));
            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(cropped));
            await using var file = File.Create(outPath);
            enc.Save(file);
            return true;
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or InvalidOperationException or COMException)
        {
            Log.Warning(ex, "crop save failed");
            return false;
        }
    }

    // Fill-mode drags: the app reports the available size and how far each divider crossed.
    void OnSideSized(object sender, SizeChangedEventArgs e)
    {
        // Canvas height excludes the header and top list rows, which are Auto-sized above the
        // player row.
        var canvas = e.NewSize.Height - HeaderBorder.ActualHeight - TopList.ActualHeight;
        _vm?.Layout.SideSized(e.NewSize.Width, canvas);
    }

    void OnStripDrag(object sender, DragDeltaEventArgs e) => _vm?.Layout.DragStrip(e.VerticalChange);
    void OnPanelDrag(object sender, DragDeltaEventArgs e) => _vm?.Layout.DragPanel(e.HorizontalChange);

}
