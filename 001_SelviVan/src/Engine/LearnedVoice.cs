namespace SelviVan.Engine;

/// <summary>Giọng đã chốt của một video — bước 2 dùng khi làm video liên quan để giữ giọng đồng bộ.</summary>
public sealed record LearnedVoice(string MoTaGiong, IReadOnlyDictionary<string, string> ThamSo, string Ngay)
{
}
