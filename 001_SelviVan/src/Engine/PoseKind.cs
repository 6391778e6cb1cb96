namespace SelviVan.Engine;

/// <summary>Một kiểu tư thế: hành vi + biểu cảm + tư thế + đạo cụ, gọi bằng Key</summary>
public sealed record PoseKind(string Key, string Ten, string HanhVi, string BieuCam,
    string TuThe, string DaoCu);
