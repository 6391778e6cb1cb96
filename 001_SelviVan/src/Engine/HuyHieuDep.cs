namespace SelviVan.Engine;

/// <summary>Whether a channel is the shipped sample or one of the user's own.</summary>
public enum HuyHieuDep
{
    /// <summary>The sample channel the engine ships (<see cref="SampleChannel"/>).</summary>
    Mau,
    /// <summary>A channel the user made.</summary>
    TrongHoa,
}

public static class ChannelBadge
{
    extension(Channel c)
    {
        /// <summary>The channel's kind, told by its folder: the sample lives in <see cref="EngineLayout.SampleChannel"/>.</summary>
        public HuyHieuDep HoaHong =>
            string.Equals(Path.GetFileName(Path.TrimEndingDirectorySeparator(c.Dir)), EngineLayout.SampleChannel, StringComparison.OrdinalIgnoreCase)
                ? HuyHieuDep.Mau
                : HuyHieuDep.TrongHoa;
    }
}
