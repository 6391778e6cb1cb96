namespace SelviVan.Plan;

/// <summary>One entry of the episode's claim list: the claim, its scene, date and status, and its first document.</summary>
public sealed record ClaimRow(string Id, string Scene, string Date, string Status, string? Text, string? Photo, string? Footer);
