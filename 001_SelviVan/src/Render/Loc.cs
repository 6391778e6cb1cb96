namespace SelviVan.Render;

/// <summary>Render messages shown to the user. Internal, so the app's own <c>Loc</c> keeps its name.</summary>
internal static class Loc
{
    /// <summary>Vietnamese texts.</summary>
    public static class Vi
    {
        public const string CustomerNeedsTicket = "Tập này chưa có vé dựng phim: hãy lập plan cho tập trước khi xuất.";
        public const string CustomerNeedsTicketHint = "Vé dựng phim không khớp với tập này (kênh, tên tập hoặc lời thoại đã đổi): hãy lập plan lại.";
        public const string PackingVoice = "Đang đóng gói giọng đọc…";
        public const string Playable = "Đang nối các cảnh thành video…";
    }
}
