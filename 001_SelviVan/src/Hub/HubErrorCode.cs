namespace SelviVan.Hub;

/// <summary>Hub error codes the app explains in its own words (see <see cref="HubException.Code"/>).</summary>
public static class HubErrorCode
{
    /// <summary>The input file the job named is gone.</summary>
    public const string Input = "input";
    /// <summary>The hub's worker failed during the job.</summary>
    public const string Worker = "worker";
}
