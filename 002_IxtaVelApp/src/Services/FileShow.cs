using System.Diagnostics;
using SelviVan.Processes;

namespace IxtaVel.App.Services;

/// <summary>Shows files to the user through the shell.</summary>
public static class FileShow
{
    /// <summary>Opens Explorer on the file's folder with the file selected.</summary>
    public static void Reveal(string path)
        => Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true })?.Dispose();

    /// <summary>Opens the file or folder with its default program.</summary>
    public static void Open(string path) => WebLink.Open(path);
}
