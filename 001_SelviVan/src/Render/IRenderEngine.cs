/*
 * Describes a render engine by code, display name and install state, with a setup step that
 * reports setup progress, a job render and a one-scene preview.
 */
using SelviVan.Store;

namespace SelviVan.Render;

/// <summary>Engine render.</summary>
public interface IRenderEngine
{
    string EngineCode { get; }
    string DisplayName { get; }
    bool IsInstalled { get; }

    EngineStatus KiemTra();

    /// <summary>
    /// Setup reports through SetupProgress and can be cancelled partway.
    /// </summary>
    Task ChuanBi(PlanStore tap, IProgress<Engine.SetupProgress> tienDo, CancellationToken huy);

    /// <summary>Render 1 job.</summary>
    Task<ExportResult> Dung(PlanStore tap, RenderOptions tuyChon, IProgress<RenderProgress> tienDo, CancellationToken huy);

    /// <summary>Xem thử 1 cảnh.</summary>
    Task<string> PreviewAsync(PlanStore tap, string maCanh, double tiLe, CancellationToken huy);
}
