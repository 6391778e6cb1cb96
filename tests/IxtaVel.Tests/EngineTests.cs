using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using IxtaVel.Mcp;
using SelviVan.Engine;
using SelviVan.Render;
using SelviVan.Store;
using SelviVan.Workspace;
using Xunit;
using P = Localization.StringTable;
using S = Resources.StringTable;

namespace IxtaVel.Tests;

[Collection(EngineSandbox.Collection)]
public sealed class EngineTests
{
    [Fact]
    public async Task ChannelCommand_MakesTheChannelFolderAndStopsAtSavingItsFile()
    {
        using var box = new EngineSandbox(customer: false);

        var run = await EngineSandbox.RunAsync(P.GetString60(), " Sổ tay/Lịch sử. ");

        FirstSave.Reached(run.Thrown);
        var dir = Path.Combine(box.Context.ChannelsDir, "Sổ tay Lịch sử");
        Assert.Equal(["episodes", "fonts", "sources"], Directory.GetDirectories(dir).Select(Path.GetFileName).Order());
        Assert.Empty(Directory.GetFiles(dir));
        Assert.Null(ActiveChannel.Get(box.Context));
    }

    [Fact]
    public void WorkspaceEnsure_WritesTheClaudeFilesAndLetsClaudeIntoTheUserFolder()
    {
        using var box = new EngineSandbox(customer: false);

        var dir = Workspace.Ensure(box.Context, "IxtaVel.exe");

        Assert.Equal(box.Context.WorkspaceDir, dir);
        var index = File.ReadAllText(Path.Combine(dir, S.CachedText1917()));
        Assert.StartsWith(S.CachedText1916(), index);
        Assert.Contains(S.CachedText1926(), index);
        var skills = Path.Combine(dir, S.CachedText1914(), S.CachedText1915());
        Assert.Equal(S.CachedText1927() + S.CachedText70(), File.ReadAllText(Path.Combine(skills, S.CachedText193() + S.CachedText183())));
        Assert.Equal(10, Directory.GetFiles(skills).Length);
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, S.CachedText1914(), S.CachedText887()))[..^S.CachedText70().Length])!;
        var folders = settings["permissions"]!["additionalDirectories"]!.AsArray().Select(n => n!.GetValue<string>()).ToList();
        Assert.Equal(new[] { box.Context.UserDir, dir }, folders);
    }

    [Fact]
    public void AgentProgressAndDone_LandInTheChannelsExchangeFolder()
    {
        using var box = new EngineSandbox(customer: false);
        var channel = box.ChannelDir("a");

        BanHangTools.BaoTienDo(channel, "viet", "phần 1\nxong");
        BanHangTools.BaoXong(tap: channel, buoc: "dien");

        var line = Assert.Single(ClaudeExchange.ReadProgress(channel));
        Assert.Equal(("viet", "phần 1 xong"), (line.Buoc, line.ThongDiep));
        Assert.True(ClaudeExchange.IsDone(channel));
        Assert.Equal(Path.Combine(channel, ChannelPaths.ExchangeDir), ClaudeExchange.DirOf(channel));
        // A folder that is no channel keeps its exchange files in a hidden folder.
        var plain = Directory.CreateDirectory(Path.Combine(box.Root, "plain")).FullName;
        BanHangTools.BaoTienDo(plain, "viet", "x");
        Assert.True(File.Exists(Path.Combine(plain, ChannelPaths.HiddenDir, ChannelPaths.ExchangeDir, ChannelPaths.ProgressFile)));
    }

    [Fact]
    public async Task AgentQuestion_IsAnsweredThroughTheExchange()
    {
        using var box = new EngineSandbox(customer: false);
        var channel = box.ChannelDir("a");

        var waiting = BanHangTools.HoiKhach(channel, " Nguồn nào đúng? ", ["A", " ", "B"]);
        ClaudeAsk? ask = null;
        for (var i = 0; i < 100 && (ask = ClaudeExchange.PendingAsk(channel)) is null; i++) await Task.Delay(50);
        Assert.NotNull(ask);
        Assert.Equal("Nguồn nào đúng?", ask.Question);
        Assert.Equal(new[] { "A", "B" }, ask.LuaChon);
        ClaudeExchange.Answer(channel, ask.Id, new JsonObject { ["traLoi"] = "B" });

        var reply = JsonNode.Parse(await waiting.WaitAsync(TimeSpan.FromSeconds(10)))!;
        Assert.Equal("B", reply["traLoi"]!.GetValue<string>());
        Assert.Null(ClaudeExchange.PendingAsk(channel));
    }

    [Fact]
    public async Task AgentQuestion_NobodyAnswers_TimesOutAndKeepsTheQuestion()
    {
        using var box = new EngineSandbox(customer: false);
        var dir = box.ChannelDir("a");

        var reply = await ClaudeExchange.WaitAsync(dir, ChannelPaths.AskNote, "q", null, TimeSpan.FromMilliseconds(200), CancellationToken.None);

        Assert.True(reply[ChannelPaths.AnsTimeout]!.GetValue<bool>());
        var ask = ClaudeExchange.PendingAsk(dir)!;
        // Asked again, the same question keeps its id, so a late answer still reaches it.
        ClaudeExchange.Answer(dir, ask.Id, new JsonObject { ["traLoi"] = "late" });
        var again = await ClaudeExchange.WaitAsync(dir, ChannelPaths.AskNote, "q", null, TimeSpan.FromSeconds(5), CancellationToken.None);
        Assert.Equal("late", again["traLoi"]!.GetValue<string>());
    }

    [Fact]
    public async Task SetupCommand_ChecksTheMachine_AndStopsAtADownloadItCannotHave()
    {
        using var box = new EngineSandbox(customer: false);
        var plan = new SetupPlan(box.Context);

        var run = await EngineSandbox.RunAsync(P.GetString55());

        Assert.IsType<HttpRequestException>(run.Thrown);
        Assert.Contains($"{P.GetString88()}{Environment.ProcessorCount}{P.GetString89()}", run.Out);
        Assert.True(plan.StepDone(SetupPlan.Probe));
        Assert.False(plan.StepDone(SetupPlan.Ollama));
        Assert.False(plan.IsComplete());
        // The site join waits for Remotion's runtime.
        Assert.False(plan.StepDone(SetupPlan.Join));
        Directory.CreateDirectory(Path.Combine(box.Context.NodeModules, EngineSchema.Remotion));
        File.WriteAllText(Path.Combine(box.Context.NodeModules, EngineSchema.Remotion, EngineLayout.PackageJson), """{"version":"4.0.0"}""");
        Assert.True(plan.StepDone(SetupPlan.Join));
    }

    [Fact]
    public async Task SetupCommand_CustomerWithoutRemotionConsent_IsRefused()
    {
        using var box = new EngineSandbox(customer: true);

        var run = await EngineSandbox.RunAsync(P.GetString55());

        Assert.Equal(2, run.Code);
        Assert.Equal(P.GetString84() + Environment.NewLine + P.GetString85() + Environment.NewLine, run.Err);
        Assert.False(EngineChoice.DaXacNhan(box.Context, P.GetString83()));
        Assert.False(new SetupPlan(box.Context).StepDone(SetupPlan.Probe));
    }

    [Fact]
    public async Task NewEpisodeCommand_SavesTheScriptInTheChannelsEpisodeBeforeTheVoiceBuild()
    {
        using var box = new EngineSandbox(customer: false);
        var channel = box.ChannelDir("a");
        var script = Path.Combine(box.Root, "script.md");
        File.WriteAllText(script, "## KHỐI A\r\nXin chào.");

        var run = await EngineSandbox.RunAsync(P.GetString58(), "a", "t1", P.GetString113(), script, P.GetString114(), Path.Combine(box.Root, "voice.wav"));

        // The channel's runtime links its folders through a Windows program, which is not here.
        Assert.IsType<Win32Exception>(run.Thrown);
        var episode = Path.Combine(channel, "episodes", "t1");
        Assert.Equal("## KHỐI A\nXin chào.\n", File.ReadAllText(EpisodeSteps.ScriptFile(episode)));
        Assert.Equal("Xin chào." + S.CachedText70(), File.ReadAllText(Path.Combine(episode, "script", S.CachedText236())));
        Assert.False(File.Exists(EpisodeSteps.VoiceFile(episode)));
    }

    [Fact]
    public async Task HubPlanCommand_PreparesTheRuntimeOfTheEpisodesChannel()
    {
        using var box = new EngineSandbox(customer: false);
        var channel = box.ChannelDir("a");
        var episode = Directory.CreateDirectory(Path.Combine(channel, "episodes", "t1")).FullName;

        var run = await EngineSandbox.RunAsync(P.GetString61(), episode);

        Assert.IsType<Win32Exception>(run.Thrown);
        var render = ChannelRuntime.RenderDir(box.Context, ChannelStore.OfEpisode(episode)!);
        Assert.True(Directory.Exists(Path.Combine(render, S.CachedText308(), S.CachedText1632())));
        Assert.True(Directory.Exists(Path.Combine(render, S.CachedText151())));
    }

    [Fact]
    public async Task SiteCommand_IsRefusedWhileTheHubHasSentNoSecret()
    {
        using var box = new EngineSandbox(customer: true);

        var run = await EngineSandbox.RunAsync(P.GetString63());

        var e = Assert.IsType<InvalidOperationException>(run.Thrown);
        Assert.Equal("Khung(package) chưa gửi mẩu xác thực — chưa thể đo/cắt.", e.Message);
        Assert.False(EngineHost.HasSecret);
    }

    [Fact]
    public async Task LocalServer_ServesTheSiteUnderItsSecretOnly_WithTheBasePatchedInHtmlAndJs()
    {
        var page = Encoding.UTF8.GetBytes($"<base href=\"/{LocalEngineServer.PathPlaceholder}/\">");
        var files = new Dictionary<string, byte[]> { ["index.html"] = page, ["a/app.js"] = page, ["a/data.bin"] = page };
        using var server = new LocalEngineServer(files, Directory.CreateTempSubdirectory("ixv-site").FullName);
        using var http = new HttpClient();
        var secret = server.Base[(server.Base.LastIndexOf('/') + 1)..];

        Assert.Equal($"<base href=\"/{secret}/\">", await http.GetStringAsync(server.SiteUrl));
        Assert.Equal($"<base href=\"/{secret}/\">", await http.GetStringAsync(server.Base + "/a/app.js"));
        Assert.Equal(page, await http.GetByteArrayAsync(server.Base + "/a/data.bin"));
        foreach (var request in new[]
        {
            new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{server.Port}/index.html"),
            new HttpRequestMessage(HttpMethod.Get, server.Base + "/missing.html"),
            new HttpRequestMessage(HttpMethod.Post, server.SiteUrl),
        })
            Assert.Equal(HttpStatusCode.NotFound, (await http.SendAsync(request)).StatusCode);
    }
}
