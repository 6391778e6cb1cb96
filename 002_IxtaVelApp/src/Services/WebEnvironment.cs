using Microsoft.Web.WebView2.Core;

namespace IxtaVel.App.Services;

/// <summary>
/// The one WebView2 environment every web view of the app shares. Its user data lives in the
/// machine folder, so the views share one browser process and its cache.
/// </summary>
public static class WebEnvironment
{
    private static Task<CoreWebView2Environment>? shared;

    /// <summary>Created on the first call; later calls get the same environment.</summary>
    public static Task<CoreWebView2Environment> GetAsync()
        => shared ??= CoreWebView2Environment.CreateAsync(null, Path.Combine(AppSettings.Dir, "WebView2"));
}
