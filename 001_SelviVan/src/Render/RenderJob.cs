/*
 * Holds the state of one background render job, which the app polls. Identity fields are set at
 * construction. Status, progress, timing and result fields are changed while the job runs.
 * Runtime-only members are marked JsonIgnore, so serializing a job keeps only the state the app
 * can observe: the process ids, the cancellation source, the store and the derived label.
 */
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using SelviVan.Plan;
using SelviVan.Store;
using Resources;

namespace SelviVan.Render;

/// <summary>
/// Một việc DỰNG PHIM chạy ngầm: trạng thái, tiến độ và kết quả, để app tự hỏi
/// thay vì chờ đóng cửa sổ.
/// </summary>
public sealed class RenderJob
{
    public string Id { get; init; } = SelviVan.Plan.NewId.Short(StringTable.CachedText494());
    public RenderJobKind Kind { get; init; }
    public string Episode { get; init; } = StringTable.CachedText66();
    public string Title { get; init; } = StringTable.CachedText66();
    public RenderJobStatus Status { get; set; }

    public string Stage { get; set; } = StringTable.CachedText495();
    public double Fraction { get; set; }
    public TimeSpan? Remaining { get; set; }
    public int? Frame { get; set; }
    public int? FramesDone { get; set; }
    public int? FramesTotal { get; set; }

    /// <summary>
    /// The bag is concurrent, so process ids can be added from several threads without a lock.
    /// </summary>
    [JsonIgnore]
    public ConcurrentBag<int> Pids { get; } = new();

    public bool Paused { get; set; }

    /// <summary>
    /// Queued is stamped in UTC when the job object is created. Started and Finished stay null
    /// until the runner sets them.
    /// </summary>
    public DateTimeOffset Queued { get; init; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? Started { get; set; }
    public DateTimeOffset? Finished { get; set; }

    public string? Output { get; set; }
    public string? Error { get; set; }
    public double? Seconds { get; set; }
    public ExportResult? Result { get; set; }

    [JsonIgnore]
    public CancellationTokenSource Cancel { get; } = new();
    [JsonIgnore]
    public PlanStore Store { get; init; } = null!;

    [JsonIgnore]
    public string KindText => Kind switch
    {
        RenderJobKind.Changed => StringTable.CachedText491() + Title,
        RenderJobKind.Full => StringTable.CachedText492() + Title,
        _ => StringTable.CachedText493() + Title,
    };
}
