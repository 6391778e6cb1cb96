using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Engine;
using SelviVan.Plan;
using SelviVan.Processes;
using Serilog;

namespace SelviVan.Hub;

// Everything the wizard needs from the server: the plan round-trip, the Khung
// pipeline, card recapture and the SU-KIEN pipeline.
public static class PlanClient
{
    // A scratch file under the render dir, unique per call and named with the
    // given prefix; callers delete it in finally.
    private static string CacheDir(string renderDir, string prefix) {
        var dir = Path.Combine(renderDir, Fs.Accounts, Fs.Scratch);
        Directory.CreateDirectory(dir);
        // The GUID makes each call's file unique, so concurrent runs for the same prefix never
        // overwrite each other's scratch files.
        return Path.Combine(dir, $"{prefix}{Fs.WorkSuffix}{Guid.NewGuid():N}{Fs.Json}");
    }

    // Sends the story file to the server and returns the plan it builds.
    static async Task<JsonObject> RemotePlanAsync(string storyPath, CancellationToken ct) {
        var session = LicenseSession.Current;
        // The session is refreshed before WhyNoPlan is checked, so the check sees the latest
        // license state.
        await session.RefreshAsync(ct);
        if (session.WhyNoPlan() is { } why) throw new HubException(Labels.LicenseBlocked, why);
        try {
            return await session.Client!.PlanAsync(await File.ReadAllBytesAsync(storyPath, ct), ct);
        } catch (HubException e) {
            // The server said no - the session needs to know,
            // the same as a refresh saying so would.
            session.ApplyHubError(e);
            throw;
        }
    }

    static readonly JsonSerializerOptions s_json = new()
    {
        // Vietnamese text must stay readable in the handoff files - the default
        // escaper turns it into \uXXXX and makes manifests unreviewable.
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    static void Cleanup(params string[] files) {
        // Deletion is best effort. An IOException is swallowed so cleanup in finally never
        // replaces the pipeline's own exception.
        foreach (var f in files)
            try { if (File.Exists(f)) File.Delete(f); } catch (IOException) { }
    }

    // Khung pipeline: the tool writes the story, the server plans it, the cards
    // are laid out, and the merged plan is written. Returns the merged plan's path.
    public static async Task<string> KhungAsync(string renderDir, Channel channel, string slug,
        Action<string>? onLine = null, CancellationToken ct = default) {
        string planPath = CacheDir(renderDir, Fs.Khung_Plan), cardsPath = CacheDir(renderDir, Fs.Khung_Cards);
        try {
            await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, Fs.Khung_Tts,
                [Fs.Khung_Plan, slug, planPath, Fs.Khung_MascotFlag, Path.Combine(channel.MascotDir, Fs.Mascot_Png)]), onLine, ct);
            onLine?.Invoke(Labels.LayoutScript);
            var plan = await RemotePlanAsync(planPath, ct);
            var episodeDir = channel.EpisodeDir(slug);
            Directory.CreateDirectory(Path.Combine(episodeDir, Fs.ScriptDir));
            await File.WriteAllTextAsync(Path.Combine(episodeDir, Fs.ScriptDir, Fs.Script_Json),
                plan[Fs.Script]!.ToJsonString(s_json), new UTF8Encoding(false), ct);
            await File.WriteAllTextAsync(cardsPath,
                plan["cardsManifest"]!.ToJsonString(s_json), new UTF8Encoding(false), ct);

            await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, Fs.Khung_Tts,
                [Fs.Khung_Layout, slug, cardsPath, Path.Combine(channel.MascotDir, Fs.StoryJs)]), onLine, ct);
            // the channel's theme goes into the plan's meta block.
            var composed = plan[Fs.Composed]!.AsObject();
            composed[Fs.Doc]![Fs.Meta] = Theme.PlanMeta(channel);
            // The merged plan goes under the cache dir rather than the scratch dir, so it survives
            // the Cleanup in finally and can be returned.
            var merged = Path.Combine(renderDir, Fs.Cache, Fs.Plans, slug + Fs.KhungToml);
            await File.WriteAllTextAsync(merged, composed.ToJsonString(s_json), new UTF8Encoding(false), ct);
            return merged;
        } finally { Cleanup(planPath, cardsPath); }
    }

    // The card kinds named by plan.json's lines that are neither listed as done
    // in the recapture manifest nor captured in the render dir yet.
    public static IReadOnlyList<string> MissingCards(string renderDir, string episodeDir, string slug) {
        var cards = new List<string>();
        var planPath = Path.Combine(episodeDir, Fs.Manifests, Fs.Plan_Json);
        // With no plan.json there is nothing to recapture, so the result is empty.
        if (!File.Exists(planPath)) return [];
        if (Plan.PlanJson.ParseObject(File.ReadAllText(planPath))["lines"] is JsonObject lines) {
            foreach (var (_, node) in lines) {
                // Only non-empty kinds are kept. The Contains check keeps the first-seen order
                // while dropping duplicates, so each kind is recaptured once.
                if (node?["video"]?["kind"]?.GetValue<string>() is { Length: > 0 } kind
                    && !cards.Contains(kind)) cards.Add(kind);
            }
        }
        // a card the recapture manifest already lists is done.
        var doneManifestPath = Path.Combine(episodeDir, Fs.Manifests, Fs.State, Fs.Arc, Fs.RecapturerManifest);
        // When the manifest is absent or is not a JSON array, nothing counts as done.
        var done = File.Exists(doneManifestPath)
            && JsonNode.Parse(File.ReadAllText(doneManifestPath)) is JsonArray arr
            ? arr.Select(n => n?["kind"]?.GetValue<string>()).ToHashSet() : [];
        var capturedDir = Path.Combine(renderDir, Fs.Cache, Fs.PlanRenderer, slug, Fs.Recaptured);
        // A card counts as missing only if it is absent from both the recapture manifest and the
        // captured dir. For example, with plan kinds [a, b, c], manifest [a] and b.json captured,
        // only c is returned.
        return [.. cards.Where(k => !done.Contains(k) && !File.Exists(Path.Combine(capturedDir, k + Fs.Json)))];
    }

    // Recapture exactly the cards the plan still needs, in one pass. Cards still
    // missing afterwards fail the render.
    public static async Task RecaptureMissingCardsAsync(string renderDir, string episodeDir, string slug,
        Action<string>? onLine = null, CancellationToken ct = default) {
        var missing = MissingCards(renderDir, episodeDir, slug);
        // When nothing is missing, the background check and the tool run are both skipped.
        if (missing.Count == 0) return;
        // without the background the recapture would only fail again, deeper in
        // with a worse message.
        if (!File.Exists(Path.Combine(episodeDir, Fs.Manifests, Fs.Recaptured, Fs.BgPng)))
            throw new InvalidOperationException("Missing arc background at arc/plan-renderer/bg.png - this arc predates background injection and cannot render SU-KIEN cards");
        onLine?.Invoke(string.Format(Fs.CreditBar_RetryProc, missing.Count));
        Log.Information("Recapturing missing SU-KIEN cards (slug {Slug}): {Cards}", slug, string.Join(", ", missing));
        try {
            await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, Fs.Khung_Scripts,
                [Fs.Khung_Scripts_Recaptured, slug, .. missing]), onLine, ct);
        } catch (InvalidOperationException e) {
            // A failing tool run is only logged here. The MissingCards check below decides the
            // outcome, so a run that errors after capturing every card still passes.
            Log.Warning(e, Fs.Khung_RecaptureMustCleanup);
        }
        // This re-reads the plan, the manifest and the captured dir from disk, so it reflects
        // whatever the tool actually wrote.
        var still = MissingCards(renderDir, episodeDir, slug);
        if (still.Count > 0)
            throw new InvalidOperationException($"Recapture left {still.Count} SU-KIEN cards unrendered - the render is broken, not you. Copy the full OBS output from this run and send it over.");
        onLine?.Invoke(Labels.Hub_Done);
    }

    // SU-KIEN (current-events) pipeline: recaptures the missing cards first, then
    // has the story planned, merges the theme in and renders. Returns the
    // merged plan's path.
    public static async Task<string> SuKienAsync(string renderDir, Channel channel, string slug,
        Action<string>? onLine = null, CancellationToken ct = default) {
        string planPath = CacheDir(renderDir, Fs.SuKien_Plan), composedPath = CacheDir(renderDir, Fs.SuKien_Merged);
        try {
            // The missing cards are recaptured before any planning. A missing background or card
            // then fails the run before the server is asked for a plan.
            await RecaptureMissingCardsAsync(renderDir, channel.EpisodeDir(slug), slug, onLine, ct);
            await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, Fs.Khung_Tts, [Fs.SuKien_Plan, slug, planPath]), onLine, ct);
            onLine?.Invoke(Labels.SuKienPlanned);
            var plan = await RemotePlanAsync(planPath, ct);
            // The theme meta is written into the plan before it is saved, so the merge step reads
            // the themed version.
            plan[Fs.Composed]![Fs.Doc]![Fs.Meta] = Theme.PlanMeta(channel);
            await File.WriteAllTextAsync(composedPath, plan.ToJsonString(s_json), new UTF8Encoding(false), ct);

            // The merged output path is passed to the merge tool and then to the render tool, so
            // the render reads what the merge wrote.
            var merged = Path.Combine(renderDir, Fs.Cache, Fs.Plans, slug + Fs.SuKienJson);
            await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, Fs.Khung_SuKien,
                [composedPath, merged]), onLine, ct);
            onLine?.Invoke(Labels.SuKienRender);
            await NodeTool.RunAsync(NodeTool.CreateToolStartInfo(renderDir, Fs.SuKien_Render, [merged]), onLine, ct);
            return merged;
        } finally { Cleanup(planPath, composedPath); }
    }
}
