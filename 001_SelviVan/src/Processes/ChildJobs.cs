using System.ComponentModel;
using System.Diagnostics;
using Serilog;

namespace SelviVan.Processes;

/// <summary>
/// Keeps the program's child processes in one Windows job object, created on first use. Off Windows, or
/// when the job can't be created, nothing is owned.
/// </summary>
public static class ChildJobs
{
    // One job per process, lazily created; null off-Windows or when job creation fails.
    private static readonly object Sync = new();
    private static JobObject? job;
    private static bool jobUnavailable;

    public static JobObject? Job
    {
        get
        {
            lock (Sync)
            {
                // Once creation has failed, later calls return null at once instead of trying
                // again.
                if (job is null && !jobUnavailable && OperatingSystem.IsWindows())
                {
                    try
                    {
                        // A fixed name, so every call in this process uses the one job created
                        // here.
                        job = JobObject.Create("SelviVan-children");
                    }
                    catch (Exception ex) when (ex is Win32Exception or PlatformNotSupportedException)
                    {
                        // Only Win32 and platform errors are caught; any other exception escapes
                        // and leaves job null, so a later call tries again.
                        jobUnavailable = true;          // don't try again
                        Log.Warning(ex, "ChildJobs.Init");
                    }
                }

                return job;
            }
        }
    }

    /// <summary>Put a spawned child in the job (+ optionally lower its scheduling priority).
    /// A child that already exited is a no-op.</summary>
    public static void Adopt(Process p, bool belowNormal)
    {
        try
        {
            JobObject? j = Job;
            // A failed Assign is only logged; the priority change below still runs.
            if (j is not null && !j.Assign(p))
            {
                Log.Warning("ChildJobs.Assign: {Name} (pid {Pid})", Name(p), p.Id);
            }

            if (belowNormal)
            {
                // This throws when the child has already exited or access is denied; the catch
                // below treats both as nothing to adopt.
                p.PriorityClass = ProcessPriorityClass.BelowNormal;
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
        {
            // exited between Start and here — nothing to adopt
        }
    }

    /// <summary>
    /// Reads the field without creating the job, so it is empty until Job has been used once.
    /// </summary>
    public static IReadOnlyList<int> Pids => job?.ProcessIds() ?? [];

    private static string Name(Process p)
    {
        try
        {
            // ProcessName throws once the process has exited, so the log line gets a placeholder
            // instead of failing.
            return p.ProcessName;
        }
        catch (InvalidOperationException)
        {
            return "(exited)";
        }
    }
}
