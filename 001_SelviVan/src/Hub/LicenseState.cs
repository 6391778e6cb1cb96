namespace SelviVan.Hub;

/// <summary>Trạng thái dùng.</summary>
public enum LicenseState
{
    /// <summary>
    /// Licence states; the names are used as they stand by callers.
    /// </summary>
    ChuaDangNhap, ChuaCoGoi, MayDaGo, HoatDong,
    NgoaiTuyen, HetNgoaiTuyen, HetHan, BiThay, BiKhoa
}
