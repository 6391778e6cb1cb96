/*
 * Drives video export through Remotion. It holds an Exporter and a Stills renderer, both built
 * from the same ffmpeg tools and render directory. Check returns a ready status at once for a
 * non-customer context. For a customer context it reads the installed version through SiteJoin and
 * asks EngineChoice whether the user confirmed this engine. ChuanBi, Dung and PreviewAsync each
 * call DamBao first, so a non-ready status stops them with an InvalidOperationException before any
 * work starts.
 */
using System.Text.Json.Nodes;
using SelviVan.Engine;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Store;
using Resources;

namespace SelviVan.Render;

/// <summary>
/// Bộ xuất video bằng Remotion. Đây là bộ xuất hoàn chỉnh duy nhất hiện nay;
/// After Effects và Premiere chỉ là khung.
/// </summary>
public sealed class RemotionEngine : IRenderEngine
{
    public const string Code = "remotion";

    private readonly Exporter _export;
    private readonly Stills _still;

    public RemotionEngine(FfmpegTools tools, string renderDir)
    {
        _export = new Exporter(tools, renderDir);
        _still = new Stills(tools, renderDir);
    }

    public string EngineCode => StringTable.CachedText481();

    public string DisplayName => StringTable.CachedText486();

    public bool IsInstalled => true;

    public Exporter Exporter => _export;
    public Stills Stills => _still;

    public EngineStatus KiemTra() => Check(EngineContext.Current);

    public static EngineStatus Check(EngineContext engine)
    {
        if (!engine.IsCustomer)
            return new EngineStatus(true, StringTable.CachedText2195(), true, null);
        var ban = new SiteJoin(engine).RemotionVersion();
        var daCo = EngineChoice.DaXacNhan(engine, StringTable.CachedText481());
        // A missing confirmation wins over a missing version. For example, if the user confirmed
        // but no version is found, the second note is used; if both are present, the note is null.
        var ghiChu = !daCo ? StringTable.CachedText2197() : ban is null ? StringTable.CachedText2196() : null;
        // The first argument depends only on whether a version was found; confirmation is passed
        // on separately as the third.
        return new EngineStatus(ban is not null, ban, daCo, ghiChu);
    }

    private void DamBao()
    {
        var bay = KiemTra();
        // A generic message is used when the status is not ready but carries no note.
        if (!bay.SanSang) throw new InvalidOperationException(bay.ViecCanLam ?? StringTable.CachedText2198());
    }

    public async Task ChuanBi(PlanStore tap, IProgress<SetupProgress> tienDo, CancellationToken huy)
    {
        DamBao();
        var engine = EngineContext.Current;
        // Site setup runs only for customer contexts; in any other context, preparation is just
        // the readiness check.
        if (engine.IsCustomer)
            await EngineHost.EnsureSiteAsync(engine, tienDo, huy);
    }

    public Task<ExportResult> Dung(PlanStore tap, RenderOptions tuyChon, IProgress<RenderProgress> tienDo, CancellationToken huy)
    {
        DamBao();
        // Only the Full flag of the options reaches the exporter.
        return _export.ExportAsync(tap, tuyChon.Full, tienDo, huy);
    }

    public Task<string> PreviewAsync(PlanStore tap, string maCanh, double tiLe, CancellationToken huy)
    {
        DamBao();
        var p = tap.Load();
        // An unknown scene id stops the preview, and the id is put inside the error message.
        var canh = p.FindScene(maCanh) ?? throw new InvalidOperationException($"{StringTable.CachedText2199()}{maCanh}{StringTable.CachedText168()}");
        // The plan is loaded once and passed along with the store, and the same plan is used to
        // choose the thumbnail frame.
        return _still.RenderFrameAsync(tap, Stills.ThumbFrame(p, canh), tiLe, huy, p);
    }
}
