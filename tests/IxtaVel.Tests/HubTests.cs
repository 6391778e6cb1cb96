using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using SelviVan.Hub;
using Xunit;
using P = Localization.StringTable;
using S = Resources.StringTable;

namespace IxtaVel.Tests;

/// <summary>
/// Tests in one xUnit collection never run in parallel, and these share LicenseSession.Current and
/// the sandbox.
/// </summary>
[Collection(EngineSandbox.Collection)]
public sealed class HubTests
{
    [Fact]
    public async Task SignInCommand_AgainstTheHubStandIn_EndsInTheHubsRefusal()
    {
        var port = EngineSandbox.FreePort();
        using var hub = StartStandIn(port);
        using var box = new EngineSandbox(customer: true, hub: EngineSandbox.HubAt($"http://127.0.0.1:{port}/"));

        var run = await EngineSandbox.RunAsync(P.GetString57());

        var e = Assert.IsType<HubException>(run.Thrown);
        Assert.Equal(403, e.Status);
        Assert.Equal(S.CachedText1332(), e.Code);
        Assert.Equal(HubAction.Retry, e.Action);
        // A refused sign-in prints nothing on standard output; the refusal is the thrown
        // HubException.
        Assert.Equal("", run.Out);
        // The refusal leaves the session signed out rather than half signed in.
        Assert.Equal(LicenseState.ChuaDangNhap, LicenseSession.Current.State);
    }

    [Fact]
    public async Task HubErrorBody_GivesCodeMessageAndPeriod_AndTheSessionTakesIt()
    {
        using var hub = new CannedHub();
        using var box = new EngineSandbox(customer: true, hub: EngineSandbox.HubAt(hub.Url));
        var session = LicenseSession.Current;

        // The hub's error body carries a code, a message under "error" and a period; a 402 with
        // this code moves the session to ChuaCoGoi.
        hub.Reply = (402, new JsonObject { [S.CachedText2376()] = S.CachedText1327(), ["error"] = "no plan", [S.CachedText1387()] = "2030-01-02T03:04:05Z" }.ToJsonString());
        // The refusal surfaces as a HubException, not as a false result.
        var e = await Assert.ThrowsAsync<HubException>(() => session.CheckLinkAsync("c", CancellationToken.None));
        Assert.Equal((S.CachedText1327(), "no plan", 402), (e.Code, e.Message, e.Status));
        // The period is read as UTC; 2030-01-02T03:04:05Z gives 2030-01-02 03:04:05 Utc.
        Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), e.ChuKyDen);
        Assert.Equal(LicenseState.ChuaCoGoi, session.State);

        // This code's text goes to the log only; the user sees the fixed sentence.
        hub.Reply = (400, new JsonObject { [S.CachedText2376()] = S.CachedText1337(), ["error"] = "internal" }.ToJsonString());
        e = await Assert.ThrowsAsync<HubException>(() => session.StartLinkAsync(CancellationToken.None));
        Assert.Equal(HubErrors.Sentence(S.CachedText1337()), e.Message);

        // A reply that is no JSON object is not retried on a call that must not be.
        hub.Reply = (502, "<html>bad gateway</html>");
        e = await Assert.ThrowsAsync<HubException>(() => session.StartLinkAsync(CancellationToken.None));
        Assert.Equal((S.CachedText1332(), S.CachedText2375(), 502), (e.Code, e.Message, e.Status));
        // Three replies set, three requests served: none of the three calls was sent twice.
        Assert.Equal(3, hub.Calls);
    }

    [Fact]
    public async Task CheckLink_WaitsWhilePending_AndASessionTheKeyDoesNotOpenSignsNobodyIn()
    {
        using var hub = new CannedHub();
        using var box = new EngineSandbox(customer: true, hub: EngineSandbox.HubAt(hub.Url));
        var session = LicenseSession.Current;

        hub.Reply = (200, new JsonObject { [S.CachedText789()] = S.CachedText2365() }.ToJsonString());
        // While the hub answers with this status, CheckLinkAsync returns false and the caller
        // keeps polling.
        Assert.False(await session.CheckLinkAsync("c", CancellationToken.None));

        // The reply says linked and carries a paid plan, but its token "t" is not one the hub's
        // key opens.
        hub.Reply = (200, new JsonObject { [S.CachedText789()] = "linked", [Envelope.Token] = "t", ["coGoi"] = true, ["veConLai"] = 9 }.ToJsonString());
        var e = await Assert.ThrowsAsync<HubException>(() => session.CheckLinkAsync("c", CancellationToken.None));

        Assert.Equal(S.CachedText1325(), e.Code);
        Assert.Equal(LicenseState.ChuaDangNhap, session.State);
        Assert.Null(session.Info);
        Assert.NotNull(session.WhyNoPlan());
        // Such a session is never written to the machine's cache file.
        Assert.False(File.Exists(Path.Combine(box.Context.MachineDir, LicenseSession.CacheFile)));
    }

    /// <summary>Starts stubs/hub on the port and waits until it listens.</summary>
    static StandIn StartStandIn(int port)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "IxtaVel.sln"))) root = Path.GetDirectoryName(root)!;
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        foreach (var a in new[] { "run", "--project", Path.Combine(root, "stubs", "hub", "HubStub.csproj"), "--", port.ToString() })
            psi.ArgumentList.Add(a);
        var process = Process.Start(psi)!;
        // Standard error is redirected, so it is read and dropped; an unread pipe can fill and
        // block the child.
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        var ready = Task.Run(async () =>
        {
            // Standard output is read until the stub prints its "listening" line; the stream
            // ending first means it quit.
            while (await process.StandardOutput.ReadLineAsync() is { } line)
                if (line.Contains("listening")) return;
            throw new InvalidOperationException("The hub stand-in stopped before it listened.");
        });
        var standIn = new StandIn(process);
        // Three minutes leaves room for dotnet run to build the stub first. Wait throws if the
        // reader task faulted, and the child is killed before the rethrow.
        try { ready.Wait(TimeSpan.FromMinutes(3)); }
        catch { standIn.Dispose(); throw; }
        // Wait returns false on timeout without throwing, so that case is checked here.
        if (!ready.IsCompletedSuccessfully) { standIn.Dispose(); throw new TimeoutException("The hub stand-in did not start."); }
        return standIn;
    }

    sealed class StandIn(Process process) : IDisposable
    {
        public void Dispose()
        {
            // The whole tree goes, so the app dotnet run started is killed as well as the
            // launcher. Kill throws InvalidOperationException when the process has already exited.
            try { process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    /// <summary>A hub that answers every call with the one reply the test sets.</summary>
    sealed class CannedHub : IDisposable
    {
        readonly HttpListener listener = new();
        public string Url { get; }
        /// <summary>
        /// Until a test sets Reply, every call gets 200 with an empty JSON object.
        /// </summary>
        public (int Status, string Body) Reply { get; set; } = (200, "{}");
        public int Calls { get; private set; }

        public CannedHub()
        {
            Url = $"http://127.0.0.1:{EngineSandbox.FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // The serving loop runs in the background for the life of the listener.
            _ = ServeAsync();
        }

        async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception e) when (e is HttpListenerException or ObjectDisposedException) { return; }
                // Every request counts, so a retry shows up as an extra call.
                Calls++;
                var body = Encoding.UTF8.GetBytes(Reply.Body);
                context.Response.StatusCode = Reply.Status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
