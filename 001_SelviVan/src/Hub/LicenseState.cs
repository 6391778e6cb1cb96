namespace SelviVan.Hub;

/// <summary>Trạng thái dùng.</summary>
public enum LicenseState
{
    /// <summary>
    /// Licence states; the names are used as they stand by callers.
    /// </summary>
    ChuaDangNhap, ChuaCoGoi, MayDaGo, HoatDong,
    NgoaiTuyen, HetNgoaiTuyen, HetHan, BiThay, BiKhoa,
    /// <summary>States the app tells apart: the plan's tickets used up (paid or free plan),
    /// not yet known, a check that failed, and too many sign-in attempts.</summary>
    GoiHet, GoiHetFree, Unknown, VerifyFailed, AttemptsExceeded
}
