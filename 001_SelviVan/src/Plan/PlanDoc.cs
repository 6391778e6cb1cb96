using System.Globalization;
using System.Text.Json.Nodes;
using SelviVan.Store;

namespace SelviVan.Plan;

/// <summary>
/// The plan document: a JSON object with its revision, its settings under <c>meta</c>, the files it
/// narrates and subtitles with, and the scenes in order. Scene times are in seconds.
/// </summary>
public sealed class PlanDoc
{
    /// <summary>Keys of a scene's subtitle entries.</summary>
    public static class K
    {
        public const string Subtitles = "Subtitles";
        public const string AudioFile = "AudioFile";
        public const string StartInVideo = "StartInVideo";
        public const string AudioVolume = "AudioVolume";
    }

    private PlanDoc(JsonObject root) => Root = root;

    public JsonObject Root { get; }

    public static PlanDoc Load(string path) => new(PlanJson.ParseObject(SafeFile.ReadAllText(path)));

    public PlanDoc Clone() => new(Root.DeepClone().AsObject());

    public long Rev
    {
        get => (long)Num(Root, "rev");
        set => Root["rev"] = value;
    }

    private JsonNode? Meta => Root["meta"];
    private JsonNode? Files => Root[SelviVan.Store.Layout.PublicKeys];

    public int Fps => (int)Num(Meta, "fps", 30);
    public string? Slug => Str(Meta, "slug");
    public string Layout => Str(Meta, "layout") ?? "";
    /// <summary>The subtitle file, relative to the render project's public folder.</summary>
    public string? SrtFile => Str(Files, "srt");
    /// <summary>The narration, relative to the render project's public folder.</summary>
    public string? VoiceFile => Str(Files, "voice");

    public JsonArray ScenesArray => Root["scenes"] as JsonArray ?? [];
    public IEnumerable<JsonObject> Scenes => ScenesArray.OfType<JsonObject>();

    public static string? Str(JsonNode? o, string key) =>
        (o as JsonObject)?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    public static double Num(JsonNode? o, string key, double fallback = 0) =>
        PlanJson.AsDouble((o as JsonObject)?[key]) ?? fallback;

    public static double Start(JsonObject scene) => Num(scene, "start");
    public static double End(JsonObject scene) => Num(scene, "end");
    public static string SceneId(JsonObject scene) => Str(scene, "id") ?? "";

    public static string SecText(double sec) => sec.ToString("0.00", CultureInfo.InvariantCulture) + "s";

    /// <summary>The part a scene belongs to: its id up to the first separator, or without its trailing number.</summary>
    public static string PartOf(string sceneId)
    {
        var cut = sceneId.IndexOfAny(['-', '.', '_']);
        if (cut > 0) return sceneId[..cut];
        var head = sceneId.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
        return head.Length > 0 ? head : sceneId;
    }

    /// <summary>Whether an entry starts within 0.06 s of the given time, the slack the cue checks allow.</summary>
    public static bool Near(JsonObject cue, double seconds) => Math.Abs(Start(cue) - seconds) < 0.06;

    public int FrameOf(double sec) => (int)Math.Round(sec * Fps);

    /// <summary>The cut frames: 0, each later scene's start frame, then <paramref name="totalFrames"/>.</summary>
    public int[] Boundaries(int totalFrames)
    {
        var scenes = Scenes.ToList();
        var cuts = new int[scenes.Count + 1];
        for (var i = 1; i < scenes.Count; i++)
            cuts[i] = Math.Clamp(FrameOf(Start(scenes[i])), cuts[i - 1], totalFrames);
        cuts[scenes.Count] = totalFrames;
        return cuts;
    }

    public JsonObject? FindScene(string id) => Scenes.FirstOrDefault(s => SceneId(s) == id);

    public int IndexOf(string sceneId)
    {
        var scenes = ScenesArray;
        for (var i = 0; i < scenes.Count; i++)
            if (scenes[i] is JsonObject s && SceneId(s) == sceneId) return i;
        return -1;
    }

    /// <summary>The scene showing at a frame, or null past the last scene's end.</summary>
    public JsonObject? SceneAtFrame(int frame) =>
        Scenes.LastOrDefault(s => FrameOf(Start(s)) <= frame && frame < FrameOf(End(s)));

    /// <summary>Indented with text left readable, or compact for a tool to read.</summary>
    public string ToJson(bool indented = true) => PlanJson.Write(Root, indented);
}
