/*
 * Checks that NodeTool.RunAsync returns a script's standard output and turns a nonzero exit into
 * an InvalidOperationException. That message starts with the script name and exit code and keeps
 * stderr but not the stdout progress line. It also checks that a cancelled token stops a long run
 * quickly. Off Windows, JobObject.Create throws while ChildJobs.Adopt still lowers a child's
 * priority and records neither a job nor a pid.
 */
using System.Diagnostics;
using SelviVan.Processes;

namespace IxtaVel.Tests;

public class ProcessTests
{
    /// <summary>
    /// Writes the script into dir and runs it with /bin/sh by its bare name, so the run relies on
    /// WorkingDirectory being dir.
    /// </summary>
    private static ProcessStartInfo Shell(string dir, string name, string script)
    {
        File.WriteAllText(Path.Combine(dir, name), script);
        var psi = new ProcessStartInfo("/bin/sh")
        {
            WorkingDirectory = dir, UseShellExecute = false,
            RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true,
        };
        psi.ArgumentList.Add(name);
        return psi;
    }

    [Fact]
    public async Task ToolRunReturnsItsOutputAndReportsAFailureOrCancelByItsName()
    {
        var dir = Directory.CreateTempSubdirectory("ixv-tool").FullName;
        // ReplaceLineEndings keeps the "one\n" comparison independent of the platform's newline.
        Assert.Equal("one\n", (await NodeTool.RunAsync(Shell(dir, "ok.sh", "echo one"))).ReplaceLineEndings("\n"));

        // The failure names the script and keeps what it said, without its progress counters.
        var e = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            NodeTool.RunAsync(Shell(dir, "fail.sh", "echo 'Rendered 3/10'\necho boom >&2\nexit 3")));
        Assert.StartsWith("fail.sh failed (exit 3)", e.Message);
        Assert.Contains("boom", e.Message);
        Assert.DoesNotContain("Rendered", e.Message);

        // The token fires after 300 ms against a 30 s sleep, so finishing within 10 s shows
        // cancellation ended the wait, not the script.
        using var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(300));
        var clock = Stopwatch.StartNew();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => NodeTool.RunAsync(Shell(dir, "slow.sh", "sleep 30"), ct: cancel.Token));
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void OffWindowsChildrenAreLoweredButJoinNoJob()
    {
        Assert.Throws<PlatformNotSupportedException>(() => JobObject.Create("SelviVan-children"));
        using var child = Process.Start("sleep", "5");
        try
        {
            // Passing true lowers the child to BelowNormal; the finally kills the sleep so it does
            // not outlive the test.
            ChildJobs.Adopt(child, true);
            Assert.Equal(ProcessPriorityClass.BelowNormal, child.PriorityClass);
            Assert.Null(ChildJobs.Job);
            Assert.Empty(ChildJobs.Pids);
        }
        finally { child.Kill(); }
    }
}
