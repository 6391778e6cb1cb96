using System.Diagnostics;

namespace SelviVan.Processes;

/// <summary>Opens links in the default browser.</summary>
/// <remarks>One place owns launching an external URL, since
/// <c>ProcessStartInfo.UseShellExecute</c> needing explicit <c>true</c>
/// on modern .NET is easy to get wrong at a call site.</remarks>
public static class WebLink
{
  /// <summary>Open <paramref name="url"/> in the default browser.</summary>
  public static void Open(string url)
  {
    // Without UseShellExecute, a URL would be treated as an executable path and fail to start.
    ProcessStartInfo info = new(url)
    {
      UseShellExecute = true
    };
    // The returned process may be null when the shell hands off to an existing browser; nothing is
    // awaited.
    Process.Start(info)?.Dispose();
  }
}
