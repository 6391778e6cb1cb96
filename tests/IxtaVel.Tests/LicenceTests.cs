/*
 * Exercises the licence session that gates plan and render work on a customer install. Each test
 * runs inside an EngineSandbox, and tests in the shared collection run one at a time. Tests drive
 * LicenseSession.Current directly or through the CLI, the tool methods and SceneRender. They then
 * check the resulting state, the refusal sentence that WhyNoRender and WhyNoPlan give, and side
 * effects such as a deleted cache file or a segments folder never created. The last tests cover
 * the update manifest's signature check and which reminders Reminders.For raises for a given plan,
 * state and clock.
 */
using System.Text.Json.Nodes;
using IxtaVel.Mcp;
using ModelContextProtocol;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Media;
using SelviVan.Plan;
using SelviVan.Render;
using SelviVan.Store;
using Xunit;
using P = Localization.StringTable;
using S = Resources.StringTable;

namespace IxtaVel.Tests;

[Collection(EngineSandbox.Collection)]
public sealed class LicenceTests
{
    /// <summary>
    /// The refusal expected from every signed-out path, built with the same HubErrors.Sentence call
    /// so the tests compare against whatever that table entry holds.
    /// </summary>
    static string SignInFirst => HubErrors.Sentence(S.CachedText1323());

    [Fact]
    public async Task StatusCommand_CustomerWithNoSession_IsSignedOutAndRefusesRenderAndPlan()
    {
        using var box = new EngineSandbox(customer: true);
        // Load with no cache file at all does not throw; it leaves the session signed out with no
        // Info, unlike the forged cache in the next test.
        LicenseSession.Current.Load();

        var run = await EngineSandbox.RunAsync(P.GetString59(), P.GetString100());

        Assert.Equal(0, run.Code);
        // The status output starts with the state's name, then carries the same sign-in sentence
        // twice, once for render and once for plan.
        Assert.StartsWith(LicenseState.ChuaDangNhap.ToString(), run.Out);
        Assert.Contains($"{P.GetString102()}{SignInFirst}{P.GetString104()}{SignInFirst}", run.Out);
        Assert.Null(LicenseSession.Current.Info);
    }

    [Fact]
    public void Load_CachedSessionThatTheHubsKeyDoesNotOpen_IsDroppedAndRefused()
    {
        using var box = new EngineSandbox(customer: true);
        var cache = Path.Combine(box.Context.MachineDir, LicenseSession.CacheFile);
        Directory.CreateDirectory(box.Context.MachineDir);
        // A cache whose token the hub's key cannot open, though its other fields claim a plan and
        // 9 tickets; none of that may survive the refusal.
        File.WriteAllText(cache, """{"token":"forged","coGoi":true,"veConLai":9}""");
        var session = LicenseSession.Current;

        var e = Assert.Throws<HubException>(session.Load);

        Assert.Equal(S.CachedText1325(), e.Code);
        Assert.Equal(HubAction.SignIn, e.Action);
        Assert.Equal(LicenseState.ChuaDangNhap, session.State);
        Assert.Null(session.Client.Token);
        // Dropping the session also deletes the cache file, so the next Load starts from nothing,
        // and the engine host is left without a secret.
        Assert.False(File.Exists(cache));
        Assert.Equal(SignInFirst, session.WhyNoRender());
        Assert.False(EngineHost.HasSecret);
    }

    [Fact]
    public async Task StepInstructions_CustomerSignedOut_AreRefusedBeforeTheHubIsAsked()
    {
        using var box = new EngineSandbox(customer: true);

        // The refusal comes before the server argument is used, so passing null for it is enough
        // here.
        var step = await Assert.ThrowsAsync<McpException>(() => BanHangTools.LayVai(null!, "kich-ban"));
        var voice = await Assert.ThrowsAsync<McpException>(() => BanHangTools.LayVai(null!, VoiceSteps.All[0]));

        Assert.Equal(SignInFirst, step.Message);
        // A voice step is refused with its own message rather than the sign-in sentence.
        Assert.Equal(P.GetString199(), voice.Message);
    }

    [Fact]
    public async Task Render_CustomerSignedOut_IsRefusedBeforeAnyWork_AndASealedTicketDoesNotOpen()
    {
        using var box = new EngineSandbox(customer: true);
        var render = Directory.CreateDirectory(Path.Combine(box.Root, "render")).FullName;
        var episode = Path.Combine(box.Root, "ep");
        var paths = new PlanPaths(episode);
        Directory.CreateDirectory(paths.Dir);
        // The plan carries a ticket under Core with a bare token that the hub never sealed, so
        // TicketGate.Read below must return null for it.
        File.WriteAllText(paths.Plan, """{"rev":1,"meta":{},"scenes":[],"Core":{"ticket":{"token":"t"}}}""");
        using var store = PlanStore.Open(episode, null, render);

        var e = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            new SceneRender(new FfmpegTools("ffmpeg", "ffprobe", "test"), render).BuildAsync(store, false, null, CancellationToken.None));

        Assert.Equal(SignInFirst, e.Message);
        // The render is refused before any work, so the segments folder is never created.
        Assert.False(Directory.Exists(paths.Segments));
        Assert.Null(TicketGate.Read(store.Load(), HubConfig.Current));
        // EpisodeId yields 32 lowercase hex characters and changes when one listed item changes.
        Assert.Matches("^[0-9a-f]{32}$", TicketGate.EpisodeId("kenh", "tap", ["a", "b"]));
        Assert.NotEqual(TicketGate.EpisodeId("kenh", "tap", ["a", "b"]), TicketGate.EpisodeId("kenh", "tap", ["a", "c"]));
    }

    [Fact]
    public void HubRefusals_SetTheSessionState_AndTheRefusalsFollowIt()
    {
        using var box = new EngineSandbox(customer: true);
        var session = LicenseSession.Current;
        var changes = 0;
        // The four ApplyHubError calls below must end with four Changed events, including the
        // offline one that leaves the state as it was.
        session.Changed += () => changes++;

        session.ApplyHubError(new HubException(S.CachedText1327(), "m"));
        Assert.Equal(LicenseState.ChuaCoGoi, session.State);
        Assert.Equal(HubErrors.Sentence(S.CachedText1327()), session.WhyNoPlan());

        session.ApplyHubError(new HubException(S.CachedText1334(), "m"));
        Assert.Equal(LicenseState.BiKhoa, session.State);
        Assert.Equal(HubErrors.Sentence(S.CachedText1334()), session.WhyNoRender());

        // Offline keeps a state that had no answer to hold on to.
        session.ApplyHubError(new HubException(S.CachedText1317(), "m"));
        Assert.Equal(LicenseState.BiKhoa, session.State);

        // This code drops the session back to signed out, and the plan refusal follows it to the
        // sign-in sentence.
        session.ApplyHubError(new HubException(S.CachedText1326(), "m"));
        Assert.Equal(LicenseState.ChuaDangNhap, session.State);
        Assert.Equal(SignInFirst, session.WhyNoPlan());
        Assert.Equal(4, changes);
    }

    [Fact]
    public void UpdateManifest_NotSignedByTheReleaseKey_IsRefused()
    {
        // A well-formed manifest whose signature field was not made with the release key; Parse
        // must throw InvalidDataException for it.
        var manifest = new JsonObject
        {
            ["type"] = UpdateManifest.Type, ["version"] = "9.9.9", ["url"] = "http://127.0.0.1/setup.exe",
            ["sha256"] = "00", ["signature"] = Convert.ToBase64String(new byte[64]).TrimEnd('='),
        };

        Assert.Throws<InvalidDataException>(() => Updater.Parse(manifest.ToJsonString(), HubConfig.ReleasePublicKeyPem));
    }

    [Fact]
    public void Reminders_FollowThePlan()
    {
        var now = new DateTime(2030, 1, 10, 0, 0, 0, DateTimeKind.Utc);
        // The plan ends 2.1 days after now with 2 tickets left, which raises both PlanEnds and
        // TicketsLow. Moving the end to 4 days and the tickets to 3 raises neither, so both
        // thresholds lie between those values.
        var paid = new LicenseInfo { CoGoi = true, HetHan = now.AddDays(2.1), VeConLai = 2 };
        static bool Never(string _) => false;

        Assert.Equal(new[] { Reminders.PlanEnds, Reminders.TicketsLow },
            Reminders.For(paid, LicenseState.HoatDong, now, Never).Select(r => r.Key));
        Assert.Empty(Reminders.For(paid with { HetHan = now.AddDays(4), VeConLai = 3 }, LicenseState.HoatDong, now, Never));
        // A trial plan gets no reminders even when it is near its end and low on tickets.
        Assert.Empty(Reminders.For(paid with { DungThu = true }, LicenseState.HoatDong, now, Never));
        // A next plan already queued silences PlanEnds, and 5 tickets is above the low mark.
        Assert.Empty(Reminders.For(paid with { GoiKeTiep = new NextPlan("b", "B", now.AddDays(2)), VeConLai = 5 }, LicenseState.HoatDong, now, Never));
        // In the HetHan state, only PlanEnds is raised once tickets are no longer low.
        Assert.Equal(new[] { Reminders.PlanEnds }, Reminders.For(paid with { VeConLai = 5 }, LicenseState.HetHan, now, Never).Select(r => r.Key));
        // With no licence and a hub newer than the app, only NewVersion is raised.
        Assert.Equal(new[] { Reminders.NewVersion }, Reminders.For(null, LicenseState.ChuaDangNhap, now, Never, hubTooNew: true).Select(r => r.Key));
        // The last argument filters by key: returning true for PlanEnds suppresses that one
        // reminder and keeps TicketsLow.
        Assert.Equal(new[] { Reminders.TicketsLow }, Reminders.For(paid, LicenseState.HoatDong, now, k => k == Reminders.PlanEnds).Select(r => r.Key));
    }
}
