namespace SelviVan.Render;

/// <summary>
/// One sound placed on the episode's audio: a file, the time it starts at and its gain. <see cref="Voice"/> marks a voice part.
/// </summary>
public sealed record AudioPart(string Path, double AtS, double GainDb, bool Voice);
