namespace SelviVan.Render;

/// <summary>Trạng thái 1 job render.</summary>
public enum RenderJobStatus
{
    /// <summary>
    /// Done, Failed and Cancelled end a job; Waiting and Running do not.
    /// </summary>
    Waiting,
    Running,
    Done,
    Failed,
    Cancelled,
}
