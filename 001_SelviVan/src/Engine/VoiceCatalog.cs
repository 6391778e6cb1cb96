/*
 * Turns the voice library JSON into a catalog of knobs and templates and looks entries up by code.
 * Parse reads the "knobs" object first, then the "templates" array, flattening each template's
 * values to strings with ValueText. A missing section, or no templates at all, throws
 * InvalidDataException.
 */
namespace SelviVan.Engine;

using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Plan;
using Resources;

/// <summary>Thư viện giọng trong Hub (giong-mau.json) — điều khoản, mẫu giọng, giá trị chấp nhận.</summary>
public sealed record VoiceCatalog(string PhienBan, IReadOnlyList<VoiceKnob> Knobs, IReadOnlyList<VoiceTemplate> Templates)
{
    /// <summary>Mẫu mặc định khi không tìm thấy mã yêu cầu.</summary>
    public const string DefaultTemplate = "gioi-tre-hai";

    /// <summary>
    /// Falls back from the requested code to DefaultTemplate, then to the first template, so for a
    /// catalog built by Parse the result is never null.
    /// </summary>
    public VoiceTemplate Template(string ma) =>
        Templates.FirstOrDefault(x => x.Ma == ma) ?? Templates.FirstOrDefault(x => x.Ma == DefaultTemplate) ?? Templates.FirstOrDefault()!;

    public VoiceKnob? Knob(string key) => Knobs.FirstOrDefault(x => x.Key == key);

    /// <summary>Giá trị JSON (chuỗi/số/khác) thành chuỗi để lưu.</summary>
    public static string ValueText(JsonNode? n) => n is null
        ? ""
        : n is JsonValue v
        ? (v.TryGetValue(out string? s) ? s : PlanJson.AsDouble(v) is { } d ? ((int)d).ToString() : n.ToJsonString())
        : n.ToJsonString();

    public static VoiceCatalog Parse(string json)
    {
        var doc = PlanJson.ParseObject(json);
        var knobs = new List<VoiceKnob>();
        foreach (var (key, nd) in doc["knobs"] as JsonObject ?? throw new InvalidDataException(StringTable.rS()))
        {
            var spec = nd?["gt"] as JsonArray ?? [];
            // Any null entry in the list becomes an empty string, which keeps the positions of the
            // other values.
            var gt = spec.Select(n => n?.GetValue<string>() ?? "").ToList();
            var why = nd?["why"] as JsonArray ?? [];
            var tips = why.Select(n => (PlanDoc.Str(n, "ma") ?? "", PlanDoc.Str(n, "ten") ?? "")).ToList();
            // When "max" is absent it defaults to the last index of the value list: three values
            // give 2, and an empty list gives -1.
            knobs.Add(new VoiceKnob(key, PlanDoc.Str(nd, "ten") ?? key, PlanDoc.Str(nd, "nhom") ?? StringTable.rU(),
                (int)PlanDoc.Num(nd, "mac", 0), (int)PlanDoc.Num(nd, "max", gt.Count - 1), gt, tips));
        }
        var tpls = new List<VoiceTemplate>();
        foreach (var t in (doc["templates"] as JsonArray ?? throw new InvalidDataException(StringTable.rv())).OfType<JsonObject>())
        {
            var vals = (t["'"] as JsonObject ?? []).ToDictionary(kv => kv.Key, kv => ValueText(kv.Value));
            tpls.Add(new VoiceTemplate(PlanDoc.Str(t, "ma") ?? StringTable.CachedText66(), PlanDoc.Str(t, "ten") ?? StringTable.CachedText66(),
                PlanDoc.Str(t, "nhom") ?? StringTable.CachedText66(), vals, PlanDoc.Str(t, "moTa") ?? StringTable.CachedText66(), PlanDoc.Str(t, "apDung") ?? StringTable.CachedText66()));
        }
        // Rejecting an empty list keeps the last fallback in Template valid.
        if (tpls.Count == 0) throw new InvalidDataException(StringTable.rY());
        return new(PlanDoc.Str(doc, "phienBan") ?? StringTable.CachedText66(), knobs, tpls);
    }
}
