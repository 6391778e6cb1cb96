/*
 * Sends JSON-line requests to one long-lived Node child process and turns its replies into plan
 * check results, tag layouts and horizontal move offsets. Check, LayoutTag and MoveDx each build a
 * request object and pass it to Request. Request holds the gate lock, starts the child through
 * EnsureStartedLocked if it is absent or exited, stamps the request with a fresh sequence number
 * and reads stdout until a reply with that number appears. Because the lock covers the whole
 * exchange, replies never interleave across threads, and process and nextId are only touched under
 * it. A failed exchange kills the child through StopLocked and is retried once against a new
 * process.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json.Nodes;
using SelviVan.Plan;
using SelviVan.Processes;
using Resources;

namespace SelviVan.Check;

/// <summary>Checks a plan in the TypeScript renderer through one persistent Node process.</summary>
public sealed class NodePlanTool(string renderDir) : IPlanTool, IDisposable
{
    private readonly string dir = renderDir;
    /// <summary>
    /// Guards process and nextId, and is held for a whole request-reply round trip so one caller
    /// cannot read another caller's reply.
    /// </summary>
    private readonly object gate = new();
    private Process? process;
    /// <summary>
    /// Incremented before each send. A reply counts only when its id field equals this value, so a
    /// line left over from an earlier, abandoned request is skipped.
    /// </summary>
    private int nextId;

    /// <summary>Kills the persistent renderer on shutdown; the next request starts a fresh one.</summary>
    public void Dispose()
    {
        lock (gate) StopLocked();
    }

    private JsonObject Request(JsonObject request)
    {
        lock (gate)
        {
            // The loop has no exit condition: it ends by returning a reply, or by an exception
            // escaping the filter once attempt is 1.
            for (var attempt = 0; ; attempt++)
                try
                {
                    EnsureStartedLocked();
                    request[StringTable.CachedText322()] = ++nextId;
                    process!.StandardInput.WriteLine(PlanJson.Write(request));
                    process.StandardInput.Flush();
                    // Lines that are not the reply to this request are skipped.
                    while (process.StandardOutput.ReadLine() is { } line)
                        if (JsonNode.Parse(line) is JsonObject { } reply
                            && reply[StringTable.CachedText322()]?.GetValue<int>() is { } id && id == nextId)
                            return reply;
                    // Reached when stdout hits end of stream because the child closed its output;
                    // throwing IOException lets the first attempt restart the child.
                    throw new IOException(StringTable.CachedText2530());
                }
                catch (Exception e) when ((e is IOException or InvalidOperationException) && attempt == 0)
                {
                    // Only the first failure is retried; the last attempt always rethrows.
                    StopLocked();
                }
        }
    }

    private void EnsureStartedLocked()
    {
        // A live child is reused; a dead one is disposed before its replacement starts.
        if (process is { HasExited: false }) return;
        StopLocked();
        var psi = NodeTool.CreateToolStartInfo(dir, StringTable.CachedText2531(), []);
        process = Process.Start(psi) ?? throw new InvalidOperationException(StringTable.CachedText2532());
        ChildJobs.Adopt(process, false);
        // Undrained stderr fills a pipe buffer and parks the child on its next log.
        process.ErrorDataReceived += static (_, _) => { };
        process.BeginErrorReadLine();
        // The child must print a greeting line before any request. Reading it here keeps it from
        // being taken as a reply, and a missing or wrong greeting fails startup, which Request
        // retries once.
        var hello = process.StandardOutput.ReadLine();
        if (hello is null || !hello.Contains(StringTable.CachedText2533(), StringComparison.Ordinal))
            throw new InvalidOperationException(StringTable.CachedText2534() + hello);
    }

    public CheckResult Check(string planFile)
    {
        var request = new JsonObject
        {
            [StringTable.CachedText2535()] = StringTable.CachedText2536(), [StringTable.CachedText782()] = planFile,
        };
        var reply = Request(request);
        // A missing or non-array error list becomes empty, and null entries become a fixed
        // placeholder string, so errors never holds null.
        var errors = (reply[StringTable.CachedText2537()] as JsonArray
                      ?? []).Select(static e => e?.GetValue<string>() ?? StringTable.CachedText66()).ToList();
        // A missing success flag reads as false.
        return new CheckResult(
            reply[StringTable.CachedText2538()]?.GetValue<bool>() ?? false,
            errors,
            reply[StringTable.CachedText2539()] as JsonObject);
    }

    public TagLayout LayoutTag(string layoutKind, string side, bool center,
                               string? content, string? role, string? anchor)
    {
        var request = new JsonObject
        {
            [StringTable.CachedText2535()] = StringTable.CachedText956(), [StringTable.CachedText975()] = layoutKind,
            [StringTable.CachedText166()] = side, [StringTable.CachedText968()] = center,
            [StringTable.CachedText969()] = content, [StringTable.CachedText970()] = role,
            [StringTable.CachedText967()] = anchor,
        };
        var reply = Request(request);
        // Unlike Check, a failure here throws, with the reply's error entries joined into the
        // message; null entries join as empty text.
        if (reply[StringTable.CachedText2538()]?.GetValue<bool>() != true)
            throw new InvalidOperationException(string.Join(StringTable.CachedText282(),
                (reply[StringTable.CachedText2537()] as JsonArray ?? []).Select(static e => e?.ToString())));
        // DeepClone detaches the layout node from the reply so it can be stored in the result; a
        // missing layout key makes this line throw.
        return new TagLayout(reply[StringTable.CachedText956()]!.DeepClone().AsObject(),
            reply[StringTable.CachedText2540()]?.GetValue<bool>() ?? false);
    }

    public double MoveDx(string mascotSrc, string moveKind, string layoutKind, string side,
                         IReadOnlyList<(double Anchor, double Offset, double Width, double Height)> tags)
    {
        // Each tuple becomes an object with four numeric fields, kept in the caller's order.
        var tagArray = new JsonArray();
        foreach (var tag in tags)
            tagArray.Add(new JsonObject
            {
                [StringTable.CachedText327()] = tag.Anchor, [StringTable.CachedText328()] = tag.Offset,
                [StringTable.CachedText329()] = tag.Width, [StringTable.CachedText330()] = tag.Height,
            });
        var request = new JsonObject
        {
            [StringTable.CachedText2535()] = StringTable.CachedText2541(), [StringTable.CachedText454()] = mascotSrc,
            [StringTable.CachedText2542()] = moveKind, [StringTable.CachedText975()] = layoutKind,
            [StringTable.CachedText166()] = side, [StringTable.CachedText2543()] = tagArray,
        };
        var reply = Request(request);
        if (reply[StringTable.CachedText2538()]?.GetValue<bool>() != true)
            throw new InvalidOperationException(string.Join(StringTable.CachedText282(),
                (reply[StringTable.CachedText2537()] as JsonArray ?? []).Select(static e => e?.ToString())));
        // A missing offset reads as 0.
        return reply[StringTable.CachedText2239()]?.GetValue<double>() ?? 0;
    }

    // Called with gate held.
    private void StopLocked()
    {
        try
        {
            // Killing the whole tree also ends any processes the Node child started.
            // InvalidOperationException or Win32Exception from a child that is already gone or
            // cannot be killed is swallowed, so disposal and restart still go ahead.
            if (process is { HasExited: false }) process.Kill(entireProcessTree: true);
        }
        catch (Exception e) when (e is InvalidOperationException or Win32Exception) { }
        process?.Dispose();
        process = null;
    }
}
