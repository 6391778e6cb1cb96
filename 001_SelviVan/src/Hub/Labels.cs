namespace SelviVan.Hub;

/// <summary>
/// Progress lines of the plan pipelines, and the code of a plan refused by the licence.
/// </summary>
public static class Labels
{
    /// <summary>The <see cref="HubException.Code"/> of a plan the licence refuses before asking the hub.</summary>
    public const string LicenseBlocked = "license_blocked";
    public const string LayoutScript = "Planning the script…";
    public const string Hub_Done = "Cards recaptured.";
    public const string SuKienPlanned = "Planning the story…";
    public const string SuKienRender = "Rendering the cards…";
}
