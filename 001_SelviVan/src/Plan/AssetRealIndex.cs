using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelviVan.Plan;

/// <summary>
/// One graphic kind with its code (Kieu), parameters and thumbnail; La matches either Kieu or the
/// legacy Cu, so older plans still resolve. A null code never matches, even when Cu is null.
/// </summary>
public sealed record GfxKind(string Kieu, string Ten, string Nhom, string DungKhi, IReadOnlyList<string> ThamSo,
                             string AnhNho, JsonObject? ViDu = null, string? Cu = null)
{
    /// <summary>True when <paramref name="code"/> is this kind's code or its legacy code (<c>Cu</c>).</summary>
    public bool La(string code) => code != null && (code == Kieu || code == Cu);
}

/// <summary>Một mục ảnh thật: nguồn, bản quyền, ghi công, nội dung, cảnh và ảnh nhỏ.</summary>
public sealed record RealPhoto(string Id, string Src, string License,
                               string GhiCong, string NoiDung, string Scene, string Thumb);
