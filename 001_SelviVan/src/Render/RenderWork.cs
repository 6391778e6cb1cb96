/*
 * Carries out one queued render job. Thumbs jobs build thumbnails through the store's Stills.
 * Every other kind calls Dung, with Full set only for Full jobs, and records its result and File
 * on the job. Engines are cached per render directory, ignoring case, so jobs for the same
 * directory share one engine.
 */
namespace SelviVan.Render;

using SelviVan.Store;
using SelviVan.Media;
using System.Collections.Concurrent;




public sealed class RenderWork : IRenderWork
{
	private readonly FfmpegTools _tools;
	private readonly ConcurrentDictionary<string, RemotionEngine> _engines;

	public RenderWork(FfmpegTools tools)
	{
		_tools = tools;
		_engines = new ConcurrentDictionary<string, RemotionEngine>(comparer: StringComparer.OrdinalIgnoreCase);
	}

	public RemotionEngine EngineOf(string renderDir)
		=> _engines.GetOrAdd(renderDir, c => new RemotionEngine(_tools, c));

	public RemotionEngine EngineOf(PlanStore store) => EngineOf(renderDir: store.RenderDir);
	public Stills StillsOf(PlanStore store) => EngineOf(store: store).Stills;

	public async Task RunAsync(RenderJob job, IProgress<RenderProgress> progress, CancellationToken ct)
	{
		// A job without a store throws here, and RenderQueue records it as Failed.
		var store = job.Store ?? throw new InvalidOperationException(message: L.Text(Say.R_0X9050));

		if (job.Kind == RenderJobKind.Thumbs) { await StillsOf(store: store).EnsureThumbsAsync(store: store, progress: progress, ct: ct); return; }

		var result = await EngineOf(store: store).Dung(tap: store, tuyChon: new RenderOptions(Full: job.Kind == RenderJobKind.Full), tienDo: progress, huy: ct);
		job.Result = result;
		job.Output = result.File;
	}
}
