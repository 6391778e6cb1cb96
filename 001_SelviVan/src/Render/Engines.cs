/*
 * Lists render engines that are not wired up yet, so the interface can show them without being
 * able to use them. The abstract base reports itself as not installed, and its status note is the
 * display name followed by a fixed suffix. Each operation throws NotSupportedException with that
 * same text. The two sealed subclasses only supply a code and a display name. RenderEngines keeps
 * the three-entry list for the interface, plus the licence texts. Its codes and names call the
 * same StringTable accessors as the subclasses, so a change to one must be made in the other too.
 */
using App.Patterns;
using SelviVan.Engine;
using SelviVan.Media;
using SelviVan.Store;
using Resources;

namespace SelviVan.Render;

/// <summary>
/// Khung cho bộ xuất chưa nối: liệt kê sẵn để giao diện biết là có, còn dùng thì
/// nói đúng sự thật là chưa hỗ trợ, chứ không im.
/// </summary>
public abstract class EngineSapCo : IRenderEngine
{
    public abstract string EngineCode { get; }
    public abstract string DisplayName { get; }
    public bool IsInstalled => false;

    /// <summary>
    /// Status checks get a non-ready status here instead of an exception. The version is null and
    /// the note is the same name plus suffix text used by the throwing members.
    /// </summary>
    public EngineStatus KiemTra() => new(false, null, false, DisplayName + StringTable.CachedText2200());

    /// <summary>
    /// This and the next two members are expression-bodied, not async. The NotSupportedException is
    /// therefore thrown as soon as the method is called, not stored in a returned task.
    /// </summary>
    public Task ChuanBi(PlanStore tap, IProgress<SetupProgress> tienDo, CancellationToken huy)
        => throw new NotSupportedException(DisplayName + StringTable.CachedText2200());

    public Task<ExportResult> Dung(PlanStore tap, RenderOptions tuyChon, IProgress<RenderProgress> tienDo, CancellationToken huy)
        => throw new NotSupportedException(DisplayName + StringTable.CachedText2200());

    public Task<string> PreviewAsync(PlanStore tap, string maCanh, double tiLe, CancellationToken huy)
        => throw new NotSupportedException(DisplayName + StringTable.CachedText2200());
}

public sealed class AfterEffectsEngine : EngineSapCo
{
    public override string EngineCode => StringTable.CachedText487();
    public override string DisplayName => StringTable.CachedText488();
}

public sealed class PremiereEngine : EngineSapCo
{
    public override string EngineCode => StringTable.CachedText489();
    public override string DisplayName => StringTable.CachedText490();
}

/// <summary>
/// Ba bộ xuất: Remotion và hai cái còn lại là khung.
/// </summary>
public static class RenderEngines
{
    public const string LicenseUrl = "https://www.remotion.dev/docs/license";

    public const string TomTatGiayPhep = "Remotion là phần mềm của Remotion VT LLC. Cá nhân và tổ chức từ 3 người trở xuống được dùng miễn phí. Tổ chức lớn hơn phải mua giấy phép công ty. IxtaVel không phân phối Remotion: app tải từ nguồn chính thức (npm) về máy bạn, và bạn tự chịu giấy phép này.";

    public const string CauXacNhan = "Tôi tự tải Remotion từ nguồn chính thức và tự chịu giấy phép Remotion (miễn phí cho cá nhân và tổ chức từ 3 người trở xuống; lớn hơn phải mua giấy phép công ty)";

    /// <summary>
    /// Only the first entry is flagged as available. The other two entries reuse the StringTable
    /// accessors of the two placeholder subclasses.
    /// </summary>
    public static IReadOnlyList<(string Ma, string Ten, bool DaCo)> DanhSach { get; } = new ReadOnlyArray<(string Ma, string Ten, bool DaCo)>(new[]
    {
        (StringTable.CachedText481(), StringTable.CachedText486(), true),
        (StringTable.CachedText487(), StringTable.CachedText488(), false),
        (StringTable.CachedText489(), StringTable.CachedText490(), false),
    });
}
