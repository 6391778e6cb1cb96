using SelviVan.Plan;
using Nodes = System.Text.Json.Nodes;

namespace SelviVan.Engine;

/// <summary>
/// Carries a channel's chosen <b>colors and fonts</b> into the render, as theme tokens built from the channel's own data.
/// </summary>
public static class Theme
{
	/// <summary>
	/// Everything about this channel that is <i>not</i> the script: its theme tokens, plus the channel's code and name.
	/// </summary>
	public static Nodes.JsonObject PlanMeta(Channel channel)
	{
		var meta = new Nodes.JsonObject
		{
			[EngineSchema.Channel] = channel.Code,
			[EngineSchema.ChannelName] = channel.Name,
			[RenderValues.MetaTheme] = Overrides(channel),
		};
		// A channel may carry its own layout properties; they are handed over as they are.
		if (channel.Data[EngineSchema.Prop] is Nodes.JsonObject prop && prop.Count > 0)
			meta[EngineSchema.Prop] = prop.DeepClone();
		return meta;
	}

	/// <summary>
	/// One colors record plus, for each font record, a record per token that font sets.
	/// </summary>
	public static Nodes.JsonObject Overrides(Channel channel)
	{
		var output = new Nodes.JsonObject();

		// Only scalar values are carried over.
		if (channel.Data[RenderValues.ThemeKey] is Nodes.JsonObject colors)
		{
			var flat = new Nodes.JsonObject();
			foreach (var (key, value) in colors)
			{
				// Nested objects and arrays inside the colors record are dropped.
				if (value is Nodes.JsonValue)
					flat[key] = value.DeepClone();
			}
			// The colors record is omitted entirely when no scalar value remains.
			if (flat.Count > 0)
				output[RenderValues.MetaColors] = flat;
		}

		if (channel.Data[RenderValues.MetaFontRoot] is not Nodes.JsonObject fonts)
			return output;

		var grouped = new Nodes.JsonObject();
		foreach (var (role, value) in fonts)
		{
			if (value is not Nodes.JsonObject font)
				continue;
			// The display font sets both the title and heading tokens; every other role sets body
			// and caption, so a later role overwrites an earlier one's tokens.
			foreach (var target in role == RenderValues.MetaFontDisplay ? new[] { RenderValues.TitleToken, RenderValues.HeadingToken } : new[] { RenderValues.BodyToken, RenderValues.CaptionToken })
			{
				grouped[target] = new Nodes.JsonObject
				{
					[RenderValues.MetaTypeface] = font[RenderValues.MetaTypeface]?.DeepClone(),
					[RenderValues.MetaSize] = RenderValues.MetaPxPrefix + PlanDoc.Str(font, RenderValues.MetaSize),
					[RenderValues.MetaHex] = font[RenderValues.MetaHex]?.DeepClone(),
				};
			}
		}
		// No font record at all when no role held an object.
		if (grouped.Count > 0)
			output[RenderValues.MetaFontRoot] = grouped;
		return output;
	}

	/// <summary>Writes <see cref="Overrides"/> as JSON.</summary>
	public static void WriteTokens(Channel channel, string file) => Store.SafeFile.WriteAtomic(file, PlanJson.Write(Overrides(channel), true));
}
