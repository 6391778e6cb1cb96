using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using SelviVan.Plan;

namespace SelviVan.Ops;

/// <summary>
/// One edit operation, in JSON <c>{"op": "…", "args": {…}}</c>.
/// </summary>
public sealed class Op
{
    public Op() { }

    public Op(string name, JsonObject args)
    {
        Name = name;
        Args = args;
    }

    [JsonPropertyName("op")]
    public string Name { get; set; } = "";

    public JsonObject Args { get; set; } = new();

    /// <summary>The scene the op names, if any.</summary>
    [JsonIgnore]
    public string? SceneId => PlanDoc.Str(Args, "sceneId");

    /// <summary>The op's name and arguments on one line, for messages.</summary>
    [JsonIgnore]
    public string OneLine => Args.Count == 0 ? Name : $"{Name} {Args.ToJsonString(PlanJson.Options)}";

    public Op Copy() => new(Name, Args.DeepClone().AsObject());

    /// <summary>An op whose arguments are the properties of <paramref name="args"/>.</summary>
    public static Op Of(string name, object args) =>
        new(name, JsonSerializer.SerializeToNode(args, PlanJson.Options)!.AsObject());
}

/// <summary>An op refused: a bad argument or a state it cannot apply to.</summary>
public sealed class OpRejected(string reason) : Exception(reason);
