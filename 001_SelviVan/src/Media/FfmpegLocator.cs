namespace SelviVan.Media;

public sealed record FfmpegTools(string Ffmpeg, string Ffprobe, string Source);

public static class FfmpegLocator
{
    public const string WingetId = "Gyan.FFmpeg";

    // Candidate ffmpeg paths in resolution order:
    // settingsPath → appDir/win-x64 → appDir → %LocalAppData%/SelviVan/bin → PATH.
    // Find resolves ffprobe as a sibling of each candidate.
    public static IEnumerable<(string Ffmpeg, string Source)> Candidates(
        string settingsPath, string appDir, string pathVariable, string localAppData)
    {
        const string exe = "ffmpeg.exe";
        // The settings path is yielded even when null or empty; Find's File.Exists check returns
        // false for those and skips it.
        yield return (settingsPath!, "settings");
        yield return (Path.Combine(appDir!, "win-x64", exe), "appdir");
        yield return (Path.Combine(appDir!, exe), "appdir");
        // Unlike the PATH entries below, the fixed candidates are yielded unchecked; Find does the
        // existence test for them.
        yield return (Path.Combine(localAppData, "SelviVan", "bin", exe), "app-store");
        if (!string.IsNullOrEmpty(pathVariable))
            foreach (var d in pathVariable.Split(Path.PathSeparator))
            {
                // Entries are trimmed so "C:\a; C:\b" still resolves; an empty entry combines to a
                // bare "ffmpeg.exe", which resolves against the current directory.
                var ff = Path.Combine(d.Trim(), exe);
                if (File.Exists(ff)) yield return (ff, "path");
            }
    }

    // Returns the first candidate whose ffmpeg and sibling ffprobe both exist, or null.
    public static FfmpegTools? Find(string? settingsPath = null, string? appDir = null, string? pathVariable = null, string? localAppData = null)
    {
        foreach (var (ffmpeg, source) in Candidates(
            settingsPath, appDir ?? AppContext.BaseDirectory,
            pathVariable ?? Environment.GetEnvironmentVariable("PATH"),
            localAppData ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)))
        {
            // An ffmpeg without a sibling ffprobe is skipped rather than paired with an ffprobe
            // found elsewhere, so both tools always come from one folder.
            if (!File.Exists(ffmpeg)) continue;
            var probe = Path.Combine(Path.GetDirectoryName(ffmpeg)!, "ffprobe.exe");
            if (File.Exists(probe)) return new FfmpegTools(ffmpeg, probe, source);
        }
        return null;
    }

    /// <summary>
    /// Only the settings path is overridable here; the other lookups use the process defaults.
    /// </summary>
    public static FfmpegTools FindOrThrow(string? settingsPath = null) =>
        Find(settingsPath) ?? throw new FileNotFoundException("No usable ffmpeg/ffprobe pair found.");

    // Returns the first line of ffmpeg's version output (15s bound), or null when the
    // run exits with a non-zero code.
    public static async Task<string?> VersionAsync(string ffmpeg, CancellationToken ct = default)
    {
        var (code, stdout, _) = await FfmpegProcess.RunToEndAsync(
            ffmpeg, ["-hide_banner", "-version"], TimeSpan.FromSeconds(15), ct);
        // Output is split on '\n' only, so Trim removes a trailing '\r' from Windows line endings.
        // Empty output with exit code 0 gives an empty string, not null.
        return code == 0 ? stdout.Split('\n').FirstOrDefault()?.Trim() : null;
    }
}
