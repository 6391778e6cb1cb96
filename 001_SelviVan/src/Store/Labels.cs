namespace SelviVan.Store;

/// <summary>The render queue's texts, by id.</summary>
public enum Say { R_0X9049, R_0X904A, R_0X904B, R_0X904C, R_0X904D, R_0X9050 }

/// <summary>Names the store writes into the op log, and the render queue's texts.</summary>
public static class L
{
    /// <summary>Log entries of a plan written whole; these are not registered ops.</summary>
    public const string create_plan = "create_plan";
    public const string replace_plan = "replace_plan";

    /// <summary>The registered op that files a note for the app, and the one that settles it.</summary>
    public static string request_regeneration => Resources.StringTable.CachedText320();
    public static string resolve_regeneration => Resources.StringTable.CachedText331();

    public static string Text(Say id) => id switch
    {
        // The name of the machine-wide render gate.
        Say.R_0X9049 => @"Global\IxtaVel.Render",
        Say.R_0X904A => "Đang chờ lượt render…",
        Say.R_0X904B => "Xong sau ",
        Say.R_0X904C => ".",
        Say.R_0X904D => "Render {Kind} failed for {Episode}",
        _ => "Việc render không có kho plan.",
    };
}

/// <summary>What a render job shows when it stops.</summary>
public static class EpisodeState
{
    public static class Muted
    {
        public static string Cancelled() => "Đã huỷ";
        public static string Failed() => "Lỗi";
    }
}
