namespace SelviVan.Text;

/// <summary>The level a notice is shown at; an empty level is plain.</summary>
public static class NoticeLevels
{
    public const string Ok = "ok";
    public const string Warn = "warn";
    public const string Idle = "idle";
    public const string Open = "open";
    public const string Bad = "bad";
}
