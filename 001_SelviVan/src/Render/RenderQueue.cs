/*
 * Runs render jobs one at a time on a background worker that Enqueue starts on demand and that
 * ends when no Waiting job remains. RunAsync takes the earliest Waiting job, and RunOne executes
 * it through IRenderWork while holding a machine-wide named semaphore. The job list and the _busy
 * flag are guarded by _gate, and Changed reports each status or progress change.
 */
using System.Diagnostics;


using SelviVan.Processes;
using SelviVan.Store;
using SelviVan.Text;
using Serilog;

namespace SelviVan.Render;

// Single FIFO compositor queue — the render gate. Submit, set it down: it renders in turn on one worker.
// Jobs are in-memory.
public sealed class RenderQueue
{
	    public const string GateName = "Local\\Studio.RenderGate";


    private readonly object _gate = new();
    /// <summary>
    /// Jobs are never removed, so this list also serves as history.
    /// </summary>
    private readonly List<RenderJob> _jobs = [];
    /// <summary>
    /// Set and cleared only under _gate, so Enqueue and an ending worker cannot both miss a new
    /// job.
    /// </summary>
    private bool _busy;
	    private readonly IRenderWork _work;

    public event Action<RenderJob>? Changed;

    /// <summary>
    /// Invoked after _busy is cleared and outside the lock, so a new worker may already be running
    /// by then.
    /// </summary>
    internal Action? AfterWorkerDecidedToEnd { get; set; }


	    public RenderQueue(IRenderWork work) => _work = work;


	    public RenderJob Enqueue(RenderJobKind kind, PlanStore store, string title)
    {
        RenderJob job;
        lock (_gate)
        {
             // A Waiting job of the same kind and episode is returned as is, and the new title and
             // store are ignored; a Running job does not count as a duplicate.
             var dupe = _jobs.FirstOrDefault(d => d.Kind == kind && d.Status == RenderJobStatus.Waiting && d.Episode == store.Paths.Root);
            if (dupe != null) return dupe;


            job = new RenderJob { Kind = kind, Episode = store.Paths.Root, Store = store, Title = title };
            _jobs.Add(job);
            if (!_busy) { _busy = true; _ = Task.Run(RunAsync); }
        }
        Changed?.Invoke(job);
        return job;
    }

    public IReadOnlyList<RenderJob> Jobs { get { lock (_gate) return _jobs.ToList(); } }
    public RenderJob? Running => Jobs.FirstOrDefault(d => d.Status == RenderJobStatus.Running);

    /// <summary>
    /// recent is the last five finished jobs in enqueue order, not finish order.
    /// </summary>
    public object Snapshot()
        => new
        {
            running = Running,
            waiting = Jobs.Where(d => d.Status == RenderJobStatus.Waiting).ToList(),
            recent = Jobs.Where(d => d.Status is RenderJobStatus.Done or RenderJobStatus.Failed or RenderJobStatus.Cancelled)
                         .TakeLast(5).ToList(),
        };

    public void CancelJob(string id)
    {
        var job = Jobs.FirstOrDefault(d => d.Id == id);
        if (job is null) return;
        lock (_gate)
        {
            // Only a Waiting job is marked here, under the lock, so the worker cannot pick it up
            // afterwards; a Running job becomes Cancelled in RunOne through the token below.
            if (job.Status == RenderJobStatus.Waiting)
            { job.Status = RenderJobStatus.Cancelled; job.Stage = EpisodeState.Muted.Cancelled(); }
        }
        Changed?.Invoke(job);
        job.Cancel.Cancel();
    }

    // Callers wait on a job rather than await it: cancelled-before-start jobs must still
    // unblock, and the queue must keep going after one fails.
    public async Task<RenderJob> WaitAsync(RenderJob job, CancellationToken ct = default)
    {
        // Polls every 200 ms; ct ends only this wait, by throwing, and leaves the job running.
        while (job.Status is RenderJobStatus.Waiting or RenderJobStatus.Running)
            await Task.Delay(200, ct);
        return job;
    }

    private async Task RunAsync()
    {
        while (true)
        {
            RenderJob? job;
            lock (_gate)
            {
                job = _jobs.FirstOrDefault(d => d.Status == RenderJobStatus.Waiting);
                if (job is null) _busy = false;
            }
            if (job is null) { AfterWorkerDecidedToEnd?.Invoke(); break; }
            await RunOne(job);
        }
    }

    // One render at a time across the machine, not one per process: a named semaphore is held from start
    // until the job finishes. While a job waits on it, its status stays Waiting.
    private async Task RunOne(RenderJob job)
    {
            // Opened per job and polled in 500 ms steps, so cancellation is seen while another
            // process holds it; held makes finally release it only if it was acquired.
            using var gateWait = new Semaphore(1, 1, L.Text(Say.R_0X9049));
			        var held = false;
        try
        {
            job.Stage = L.Text(Say.R_0X904A);
            Changed?.Invoke(job);
            while (!(held = gateWait.WaitOne(500))) job.Cancel.Token.ThrowIfCancellationRequested();
            job.Cancel.Token.ThrowIfCancellationRequested();

            job.Status = RenderJobStatus.Running;
            job.Started = DateTimeOffset.UtcNow;
            Changed?.Invoke(job);

            // Report through Progress<T>, which captures the synchronisation context.
            var progress = new Progress<RenderProgress>(p =>
            {
                job.Stage = p.Stage;
                job.Fraction = p.Fraction;
                job.Remaining = p.Remaining;
                // Frame keeps its last value when a report omits it, but Done and Total are
                // overwritten even with null.
                if (p.Frame is { } frm) job.Frame = frm;
                job.FramesDone = p.Done;
                job.FramesTotal = p.Total;
				                Changed?.Invoke(job);
            });

            var sw = Stopwatch.StartNew();
            NodeTool.Tracker.Value = job.Pids;
            await _work.RunAsync(job, progress, job.Cancel.Token);
            // Rounded to one decimal: for example, 83.47 s elapsed is stored as 83.5.
            job.Seconds = Math.Round(sw.Elapsed.TotalSeconds, 1);
            job.Status = RenderJobStatus.Done; job.Fraction = 1; job.Remaining = null;
            job.Stage = L.Text(Say.R_0X904B) + PlainLog.Duration(TimeSpan.FromSeconds(job.Seconds ?? 0)) + L.Text(Say.R_0X904C);
        }
        catch (OperationCanceledException)
        {
            job.Status = RenderJobStatus.Cancelled; job.Stage = EpisodeState.Muted.Cancelled();
        }
        catch (Exception exc)
        {
            job.Status = RenderJobStatus.Failed; job.Error = exc.Message; job.Stage = EpisodeState.Muted.Failed();
            Log.Error(exc, L.Text(Say.R_0X904D), job.Kind, job.Episode);
        }
        finally
        {
            if (held) gateWait.Release();
            // Stamped for every outcome of this method, including a cancel during the gate wait.
            job.Finished = DateTimeOffset.UtcNow;
            Changed?.Invoke(job);
        }
    }


}
