namespace SelviVan.Hub;

/// <summary>Hub error codes the code branches on by pattern, so they must be constants.</summary>
public static class HubError
{
    /// <summary>This app is older than the hub accepts.</summary>
    public const string TooNew = "too_new";
}
