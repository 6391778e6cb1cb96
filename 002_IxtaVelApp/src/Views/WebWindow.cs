/*
 * Shows a web page in a WebView2 control placed under a title bar, and hands messages posted by
 * the page to an optional callback. The constructor only builds the layout. WebView2 setup waits
 * for Loaded, then maps an optional virtual host to a local folder, turns off dev tools and
 * context menus, subscribes to messages and navigates. If setup fails with a runtime, state or COM
 * error, the window's content is replaced with an error text. ShowHelp serves an installed help
 * page through a mapped host. ShowRigEditor opens an editor page from a local engine server and
 * saves an override when the page posts a matching message.
 */
namespace IxtaVel.App.Views;

using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using IxtaVel.App.Services;
using SelviVan.Engine;
using SelviVan.Plan;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Serilog;
using Wpf.Ui.Controls;
using global::Resources;

/// <summary>
/// WebView2 窗体：承载帮助页与调谐编辑器页面。
/// 页面通过 <c>window.chrome.webview.postMessage</c> 发回的 JSON 消息交给构造时传入的回调处理。
/// </summary>
public sealed class WebWindow : FluentWindow {
    private readonly WebView2 web = new();
    private readonly string url;
    /// <summary>
    /// Optional host-to-folder mapping. When present, it is applied before navigation so the URL
    /// can name the virtual host.
    /// </summary>
    private readonly (string Host, string Folder)? mapped;
    private readonly Action<JsonObject>? onMessage;

    public WebWindow(string title, string url, double width, double height, (string Host, string Folder)? mapped = null, Action<JsonObject>? onMessage = null) {
        Title = title;
        Width = width;
        Height = height;
        this.url = url;
        this.mapped = mapped;
        this.onMessage = onMessage;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ExtendsContentIntoTitleBar = true;
        WindowBackdropType = WindowBackdropType.None;
        Background = (System.Windows.Media.Brush)global::System.Windows.Application.Current.FindResource(StringTable.ds());

        Grid root = new();
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());
        _ = root.Children.Add(new TitleBar { Title = title, ShowHelp = false });
        Grid.SetRow(web, 1);
        _ = root.Children.Add(web);
        Content = root;

        // Setup waits for Loaded, so the WebView2 control is already in the visual tree when its
        // core is created.
        Loaded += async (_, _) => await InitializeWebViewAsync();
    }

    /// <summary>
    /// Initializes WebView2 and navigates to the page.
    /// </summary>
    private async Task InitializeWebViewAsync() {
        _ = Directory.CreateDirectory(AppSettings.Dir);

        try {
            CoreWebView2Environment env = await WebEnvironment.GetAsync();
            await web.EnsureCoreWebView2Async(env);
            CoreWebView2 core = web.CoreWebView2;
            // The mapping must exist before Navigate, or the first request to the virtual host
            // would not be resolved.
            if (mapped is { } m) {
                core.SetVirtualHostNameToFolderMapping(m.Host, m.Folder, CoreWebView2HostResourceAccessKind.Allow);
            }

            core.Settings.AreDevToolsEnabled = false;
            core.Settings.AreDefaultContextMenusEnabled = false;
            // The handler is attached before Navigate, so messages posted by the page as soon as
            // it loads are not missed.
            core.WebMessageReceived += OnWebMessageReceived;
            core.Navigate(url);
        } catch (Exception e) when (e is WebView2RuntimeNotFoundException or InvalidOperationException or COMException) {
            string mid = StringTable.lT();
            Log.Error(e, mid);
            string text = e is WebView2RuntimeNotFoundException ? StringTable.lU() : StringTable.lt();
            // Replacing Content removes both the title bar and the web view, so only the message
            // is shown.
            Content = new System.Windows.Controls.TextBlock { Text = text, Margin = new Thickness(24), Foreground = System.Windows.Media.Brushes.White };
        }
    }

    private void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e) {
        if (onMessage == null) {
            return;
        }
        // Messages for which ParseObject returns null are ignored.
        JsonObject? msg = PlanJson.ParseObject(e.WebMessageAsJson);
        if (msg != null) {
            onMessage(msg);
        }
    }

    /// <summary>
    /// 打开随程序安装的帮助页；页面文件不存在时给出提示。
    /// </summary>
    public static void ShowHelp(Window owner, string page) {
        string dir = Path.Combine(AppContext.BaseDirectory, StringTable.dT());
        // The page name plus the extension must exist under the installed help folder, or only a
        // message box appears.
        if (!File.Exists(Path.Combine(dir, page + StringTable.dt()))) {
            _ = System.Windows.MessageBox.Show(owner, StringTable.dU(), StringTable.du());
            return;
        }
        // The URL is the prefix, page name and extension, and the host is mapped to the help
        // folder so the file is served from disk.
        new WebWindow(StringTable.dV(), StringTable.dv() + page + StringTable.dt(), 900, 720, (StringTable.dW(), dir)) {
            Owner = owner,
        }.Show();
    }

    /// <summary>打开调谐编辑器：保存覆盖后调用 saved 并关闭窗口。</summary>
    public static void ShowRigEditor(Window owner, Channel channel, string sha1, string src, Action saved) {
        EngineContext eng = EngineContext.Current;
        string runtime = ChannelRuntime.Ensure(eng, channel);
        LocalEngineServer server = EngineHost.Server(runtime);
        // The review URL is rewritten with an ordinal replace, and the source is escaped so
        // characters such as & or spaces stay inside the query value.
        string url = server.ReviewUrl.Replace(StringTable.dw(), StringTable.dX(), StringComparison.Ordinal) + StringTable.dx() + Uri.EscapeDataString(src);
        // The variable is declared before construction so the message callback can capture it and
        // close the window.
        WebWindow? dlg = null;
        dlg = new(StringTable.dY(), url, 1280, 760, onMessage: async msg => {
            // Only a message with the expected type value and an object payload leads to a save.
            if (PlanDoc.Str(msg, StringTable.Pw()) != StringTable.PX()) {
                return;
            }
            if (msg[StringTable.Px()] is not JsonObject over) {
                return;
            }
            // The callback and Close run only after the save has finished.
            await ChannelMascot.SaveOverrideAsync(eng, channel, sha1, over, CancellationToken.None);
            saved();
            dlg?.Close();
        }) {
            Owner = owner,
        };
        dlg.Show();
    }
}
