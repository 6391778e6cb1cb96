using System;

namespace SelviVan.Render;
/// <summary>Export result.</summary>
public sealed record ExportResult(
    string File, BuildResult Build, Loudness Loudness, QcReport Qc,
    TimeSpan Elapsed);
