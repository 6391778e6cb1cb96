namespace SelviVan.Engine;

/// <summary>One surface word with the moment it is voiced.</summary>
public sealed record HeardWord(string Text, double Start, double End);
