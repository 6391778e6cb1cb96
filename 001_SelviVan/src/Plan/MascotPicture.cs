namespace SelviVan.Plan;

/// <summary>One mascot picture: its file, the behaviour and expression it shows, and whether it may be mirrored.</summary>
public sealed record MascotPicture(string File, string HanhVi, string Expression, bool Mirrorable, string MirrorStandIn);
