using Resources;

namespace SelviVan.Hub;

/// <summary>
/// File, folder, key and tool names of the plan pipelines in <see cref="PlanClient"/>.
/// </summary>
public static class Fs
{
    // Scratch files: <render>/<Accounts>/<Scratch>/<prefix><WorkSuffix><guid><Json>.
    public const string Accounts = ".ixtavel";
    public const string Scratch = "scratch";
    public const string WorkSuffix = "-";
    public const string Json = ".json";

    // The Khung pipeline: one node tool with sub-commands.
    public const string Khung_Tts = "scripts/khung.ts";
    public const string Khung_Plan = "plan";
    public const string Khung_Cards = "cards";
    public const string Khung_Layout = "layout";
    public const string Khung_MascotFlag = "--mascot";
    public const string Mascot_Png = "front.png";
    public const string StoryJs = "story.json";

    // The plan the hub returns, and where its parts go.
    public const string Script = "script";
    public const string ScriptDir = "kich-ban";
    public const string Script_Json = "script.json";
    public const string Composed = "composed";
    public const string Doc = "doc";
    public const string Meta = "meta";
    // The merged plan goes where the episode build (Store) looks for it, in the folder ChannelRuntime makes.
    public static string Cache => StringTable.CachedText308();
    public static string Plans => StringTable.CachedText1632();
    public static string KhungToml => StringTable.CachedText1977();

    // Card recapture: <episode>/<Manifests>/..., <render>/<Cache>/<PlanRenderer>/<slug>/<Recaptured>/<kind>.json.
    public const string Manifests = "arc";
    public const string Plan_Json = "plan.json";
    public const string State = "state";
    public const string Arc = "arc";
    public const string RecapturerManifest = "recaptured.json";
    public const string PlanRenderer = "su-kien";
    public const string Recaptured = "plan-renderer";
    public const string BgPng = "bg.png";
    public const string Khung_Scripts = "scripts/cards.ts";
    public const string Khung_Scripts_Recaptured = "recapture";
    /// <summary>{0} is the number of cards.</summary>
    public const string CreditBar_RetryProc = "Recapturing {0} cards…";
    public const string Khung_RecaptureMustCleanup = "Card recapture failed; checking which cards are still missing";

    // The SU-KIEN pipeline.
    public const string SuKien_Plan = "su-kien";
    public const string SuKien_Merged = "su-kien-merged";
    public const string SuKienJson = ".su-kien.json";
    public const string Khung_SuKien = "scripts/su-kien-merge.ts";
    public const string SuKien_Render = "scripts/su-kien-render.ts";
}
