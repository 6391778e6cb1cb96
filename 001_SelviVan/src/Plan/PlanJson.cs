using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelviVan.Plan;

/// <summary>The JSON settings and helpers every plan, log and store file is read and written with.</summary>
public static class PlanJson
{
    /// <summary>camelCase names; text kept readable rather than escaped.</summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    private static readonly JsonSerializerOptions Indented = new(Options) { WriteIndented = true };

    /// <summary>Round-trip time stamps in the exchange files.</summary>
    public const string DateTimeFormat = "o";

    public static JsonObject ParseObject(string json) =>
        JsonNode.Parse(json) as JsonObject ?? throw new InvalidDataException("Expected a JSON object.");

    public static string Write(JsonNode node, bool pretty = false) => node.ToJsonString(pretty ? Indented : Options);

    public static string Serialize<T>(T value, bool indented = false) =>
        JsonSerializer.Serialize(value, indented ? Indented : Options);

    public static T Deserialize<T>(string json) =>
        JsonSerializer.Deserialize<T>(json, Options) ?? throw new InvalidDataException("Empty JSON.");

    /// <summary>The number a node holds, or null when it is not a number.</summary>
    public static double? AsDouble(JsonNode? n) =>
        n is JsonValue v && v.GetValueKind() == JsonValueKind.Number
            ? double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture)
            : null;
}
