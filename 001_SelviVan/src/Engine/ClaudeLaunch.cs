using System.Text.Json.Nodes;

namespace SelviVan.Engine;

/// <summary>
/// What Claude Code is allowed to reach when it runs in the workspace: the user's folder and the
/// folders the job works in.
/// </summary>
public static class ClaudeLaunch
{
    /// <summary>The user folder first, then each given folder once, all as full paths.</summary>
    public static IReadOnlyList<string> Folders(string userDir, IEnumerable<string> dirs) =>
        [.. new[] { userDir }.Concat(dirs).Select(Path.GetFullPath).Distinct(StringComparer.OrdinalIgnoreCase)];

    /// <summary>Claude Code's settings file: the folders it may read and write besides its own.</summary>
    public static JsonObject Settings(IReadOnlyList<string> folders) => new()
    {
        ["permissions"] = new JsonObject
        {
            ["additionalDirectories"] = new JsonArray([.. folders.Select(f => JsonValue.Create(f))]),
        },
    };
}
