using System.Text.Json;
using System.Text.Json.Nodes;

namespace IxtaVel.App.Services;

/// <summary>
/// Readies the Claude CLI's user config for a run in a folder, so a run under the pseudo console
/// does not stop at the folder-trust question.
/// </summary>
public static class ClaudeConfig
{
    private const string ConfigName = ".claude.json";
    private const string Projects = "projects";
    private const string TrustAccepted = "hasTrustDialogAccepted";

    /// <summary>
    /// Marks <paramref name="dir"/> as a trusted project in the config file (the user's own when
    /// <paramref name="configFile"/> is null) and returns what it changed; nothing when it was
    /// already so. A config that is not a JSON object is left alone.
    /// </summary>
    public static IReadOnlyCollection<string> Prepare(string dir, string? configFile)
    {
        var file = configFile ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ConfigName);
        JsonObject root;
        try
        {
            if ((File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : new JsonObject()) is not JsonObject found)
                return [];
            root = found;
        }
        catch (JsonException)
        {
            return [];
        }

        // The CLI keys projects by their full path with forward slashes.
        var key = Path.GetFullPath(dir).Replace('\\', '/');
        if (root[Projects] is not JsonObject projects)
            root[Projects] = projects = [];
        if (projects[key] is not JsonObject project)
            projects[key] = project = [];

        var changed = new List<string>();
        if (project[TrustAccepted]?.GetValueKind() != JsonValueKind.True)
        {
            project[TrustAccepted] = true;
            changed.Add(key + ": " + TrustAccepted);
        }

        if (changed.Count > 0)
            File.WriteAllText(file, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        return changed;
    }
}
