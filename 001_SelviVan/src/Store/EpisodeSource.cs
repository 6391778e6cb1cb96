namespace SelviVan.Store;

/// <summary>
/// the episode's source — <c>episode.json</c>.
/// Carries no game state; it is a bundle artifact.
/// </summary>
public sealed class EpisodeSource
{
    public string Plan { get; set; } = "";          // the full plan
    /// <summary>
    /// No initializer, so this stays null until set, unlike Plan.
    /// </summary>
    public string BaseVideo { get; set; }
    /// <summary>
    /// Stamped in UTC when the object is constructed, unless overwritten.
    /// </summary>
    public DateTimeOffset Created { get; set; } = DateTimeOffset.UtcNow;
}
