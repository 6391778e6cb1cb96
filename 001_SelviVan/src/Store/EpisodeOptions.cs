/*
 * Keeps one per-episode setting, the minutes, in .akit/options.json under the episode root. A
 * trial run always gets TrialMinutes without reading the disk, and a missing file or a missing
 * minutes key gives DefaultMinutes.
 */
using System.Text.Json.Nodes;
using SelviVan.Plan;

namespace SelviVan.Store;

/// <summary>
/// Per-episode dien settings, read from the episode's own folder.
/// </summary>
public static class EpisodeOptions
{
    public const int DefaultMinutes = 8;
    /// <summary>Minutes used for a trial run.</summary>
    public const int TrialMinutes = 3;

    private static string File(string root) => Path.Combine(root, ".akit", "options.json");

    public static void SetMinutes(string root, int minutes)
    {
        Directory.CreateDirectory(Path.Combine(root, ".akit"));
        // Writes a fresh object, so any other keys already in the file are dropped.
        System.IO.File.WriteAllText(File(root), new JsonObject { ["minutes"] = minutes }.ToJsonString());
    }

    public static int MinutesFor(string root, bool trial) =>
        trial ? TrialMinutes
        : !System.IO.File.Exists(File(root)) ? DefaultMinutes
        : PlanJson.ParseObject(System.IO.File.ReadAllText(File(root)))["minutes"]?.GetValue<int>() ?? DefaultMinutes;
}
