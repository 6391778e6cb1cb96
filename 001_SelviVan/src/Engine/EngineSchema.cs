namespace SelviVan.Engine;

/// <summary>
/// Keys of the engine's own JSON files: the site stamp, the sample stamp and the plan meta of a channel.
/// </summary>
public static class EngineSchema
{
    /// <summary>A DateTime format: round-trip.</summary>
    public const string Stamp = "o";
    /// <summary>Remotion's npm package, and the stamp key for its version.</summary>
    public const string Remotion = "remotion";
    public const string Version = "version";
    public const string BuildKey = "buildKey";
    public const string FetchedAt = "fetchedAt";

    public const string Channel = "channel";
    public const string ChannelName = "channelName";
    /// <summary>A channel's own layout properties, handed to the render as they are.</summary>
    public const string Prop = "props";
}
