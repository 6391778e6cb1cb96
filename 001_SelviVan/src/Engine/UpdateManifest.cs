namespace SelviVan.Engine;

/// <summary>
/// Values of the release manifest <see cref="Updater"/> reads.
/// </summary>
public static class UpdateManifest
{
    /// <summary>The manifest's type: it describes the installer.</summary>
    public const string Type = "installer";
    /// <summary>The minimum version when the manifest names none: any.</summary>
    public const string MinimumAny = "0.0";
}
