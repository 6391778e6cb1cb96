/*
 * Assembles a markdown writing brief for one scene and saves it. Brief loads the plan, keeps the
 * cues that begin inside the scene's span, and lists them with the cast and the allowed props. It
 * then appends a template with {scene} and {startIndex} filled in. Write builds that template
 * through RoleBrief and stores the brief as commands/<sceneId>.md.
 */
using System.Text;
using SelviVan.Plan;
using Resources;

namespace SelviVan.Store;

/// <summary>
/// Builds the writing brief for one scene — script, cast, allowed props and the filled
/// template — and writes it under <c>commands/</c>.
/// </summary>
public static class DienRequest
{
    public static string Brief(PlanStore store, string sceneId, string filledTemplate)
    {
        var doc = store.Load();
        // An unknown scene id stops here with InvalidDataException, before any text is built.
        var scene = doc.FindScene(sceneId) ?? throw new InvalidDataException($"no scene {sceneId}");
        var start = PlanDoc.Start(scene);
        var end = PlanDoc.End(scene);
        // A cue's start may sit up to 0.06 s before the scene's start but must be strictly before
        // its end: for a 10–14 s scene, a cue at 9.95 is kept, while cues at 9.9 or 14.0 are not.
        var cues = store.Cues.Where(c => c.Start >= start - 0.06 && c.Start < end).ToList();
        var sb = new StringBuilder();
        sb.AppendLine($"# Prompt Dien — screen `{sceneId}` · episode {doc.Slug}");
        sb.AppendLine();
        sb.AppendLine($"Cue time: **{end - start:0.##}s** ({PlanDoc.Str(scene, "name") ?? "?"}).");
        sb.AppendLine();
        sb.AppendLine("## Script:");
        foreach (var c in cues) sb.AppendLine($"{c.Index}. {c.Text}");
        sb.AppendLine();
        sb.AppendLine("## Cast (verbatim names):");
        sb.AppendLine(string.Join(", ", store.Choices.CastPictures
            .Select(c => c.Replace(" (female)", "", StringComparison.Ordinal).Replace(" (nhỏ)", "", StringComparison.Ordinal))));
        sb.AppendLine();
        sb.AppendLine("## Allowed props (policy — do NOT invent):");
        foreach (var p in store.Choices.Acts)
            sb.AppendLine($"- {p.Code} · {p.Name} — `{p.Uses}{(p.Prop == null ? "" : " · prop=" + p.Prop)}`");
        sb.AppendLine();
        // When no cue falls in the scene, {startIndex} becomes 1.
        var rules = filledTemplate.Replace("{scene}", sceneId, StringComparison.Ordinal)
            .Replace("{startIndex}", (cues.FirstOrDefault()?.Index ?? 1).ToString(), StringComparison.Ordinal);
        sb.Append(rules);
        return sb.ToString();
    }

    public static string Write(PlanStore store, string sceneId)
    {
        var commands = new Dictionary<string, string>(RoleBrief.Commands(store.Load().Slug, store.Paths.Root, false));
        var filled = RoleBrief.Fill(RoleBrief.DevTemplate(store.RenderDir, StringTable.CachedText181()), commands);
        var text = Brief(store, sceneId, filled);
        var dir = Path.Combine(store.Paths.Dir, "commands");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, sceneId + ".md");
        // The brief is written as UTF-8 without a byte-order mark, and an earlier brief for the
        // same scene is overwritten.
        File.WriteAllText(path, text, new UTF8Encoding(false));
        return path;
    }
}
