using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelviVan.Plan;

namespace SelviVan.Ops;

public static partial class OpRegistry
{
    /// <summary>Checks an op's arguments against its parameters: required, type, bounds, length and choices.</summary>
    private static void Chk(OpDefinition def, JsonObject args)
    {
        foreach (var p in def.Params)
        {
            // A null value counts as not supplied, as in OpCall.Has.
            if (args[p.Name] is not { } v)
            {
                if (p.Required) throw new OpRejected($"need {p.Name}");
                continue;
            }
            var kind = v.GetValueKind();
            var ok = p.Type switch
            {
                ParamType.String => kind == JsonValueKind.String,
                ParamType.Int => kind == JsonValueKind.Number && Number(v) % 1 == 0,
                ParamType.Number => kind == JsonValueKind.Number,
                ParamType.Bool => kind is JsonValueKind.True or JsonValueKind.False,
                ParamType.Array => kind == JsonValueKind.Array,
                _ => kind == JsonValueKind.Object,
            };
            if (!ok) throw new OpRejected($"{p.Name} must be {TypeName(p.Type)}");
            if (p.Type is ParamType.Int or ParamType.Number)
            {
                var n = Number(v);
                if (n < p.Min || n > p.Max)
                    throw new OpRejected($"{p.Name} must be in {Bound(p.Min)}..{Bound(p.Max)}");
            }
            if (p.Type == ParamType.String)
            {
                var s = v.GetValue<string>();
                if (p.MaxLength is { } max && s.Length > max)
                    throw new OpRejected($"{p.Name} is longer than {max} characters");
                if (p.Choices is { } choices && !choices.Contains(s))
                    throw new OpRejected($"{p.Name} must be one of {string.Join(", ", choices)}");
            }
        }
    }

    private static double Number(JsonNode v) => PlanJson.AsDouble(v) ?? double.NaN;

    private static string Bound(double? b) => b?.ToString(CultureInfo.InvariantCulture) ?? "";
}
