namespace IxtaVel.App.ViewModels;

/// Các bước theo thứ tự.
public enum StartStep
{
    /// <summary>
    /// Members are declared in step order; comparisons between steps rely on this declaration
    /// order.
    /// </summary>
    Claude,
    DangNhap,
    Goi,
    Kenh,
    NoiDung,
    Giong,
    PhanTich,
    Duyet,
    Xuat
}

/// «Claude hỏi gì» — lớp phủ cần vẽ.
public enum ClaudeOverlay { None, DanY, Hoi, KichBan, Xem }

/// Chỉ số các tab.
public static class AppTabs
{
    /// <summary>
    /// These constants are positional indexes into the main tab control, so reordering tabs means
    /// renumbering these values.
    /// </summary>
    public const int Start = 0, Channels = 1, Steps = 2, Review = 3, Agent = 4,
        Export = 5, Referral = 6, Settings = 7;
}

public static class PanelTabs
{
    public const int Detail = 0, Notes = 1, Log = 2, Proposals = 3;
}
