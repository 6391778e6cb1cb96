namespace SelviVan.Engine.Review;

/// <summary>Words on the app's command line that start it for a remote job (by name).</summary>
public enum RemoteCommand
{
    /// <summary>Takes the screenshots; skips the setup window.</summary>
    Screenshot,
    /// <summary>Detects only; the licence cache is not loaded.</summary>
    Detect,
    /// <summary>Starts with no episode open.</summary>
    New,
}
