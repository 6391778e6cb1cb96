namespace SelviVan.Engine;

/// <summary>
/// Notes written into files a person may open by hand.
/// </summary>
public static class ReferenceFiles
{
    /// <summary>Heads a new rig override file.</summary>
    public const string GangSung =
        "Per-pose rig overrides, keyed by the SHA-1 of the pose PNG. The rig editor writes them; gun-rig.ts reads them.";
}
