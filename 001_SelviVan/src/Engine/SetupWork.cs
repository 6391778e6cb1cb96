namespace SelviVan.Engine;

/// <summary>
/// The step and texts <see cref="SiteJoin"/> reports while it builds the render site.
/// </summary>
public static class SetupWork
{
    public const string Install = "site";
    public const string Preparing = "Preparing";
    public const string Bundling = "Bundling";
    public const string Packing = "Packing";
    public const string Done = "Done";
}
