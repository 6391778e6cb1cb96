/*
 * Runs either as a one-shot command-line tool or as an MCP server over standard input and output,
 * and the first argument decides which. Main first picks a log directory, tries to load the
 * license session for customer contexts, and sets up a rolling Serilog file log. It then either
 * hands the arguments to RunCommandAsync or builds a host whose tools come from this assembly.
 * RunCommandAsync matches args[0] against table strings in a fixed order and runs the first branch
 * that matches. Exit code 0 means success, 1 means failure, and 2 means a usage or setup problem.
 * Ffmpeg processes are killed and the log is flushed on every exit path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using IxtaVel.Mcp;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Media;
using SelviVan.Ops;
using SelviVan.Plan;
using SelviVan.Processes;
using SelviVan.Render;
using SelviVan.Store;
using Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using Serilog;

namespace App.Cli;

internal class Program
{
    /// <summary>
    /// Returns the command's own exit code in command mode, 0 once the hosted server stops
    /// normally, and 1 for any exception that reaches the outer catch.
    /// </summary>
    private static async Task<int> Main(string[] args)
    {
        // Customer contexts write logs to the engine's logs directory. Every other context uses a
        // folder under local application data built from two table segments.
        var logDir = EngineContext.Current.IsCustomer
            ? EngineContext.Current.LogsDir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.GetString142(), StringTable.GetString143());
        if (EngineContext.Current.IsCustomer)
        {
            // A HubException from Load is ignored so that logging and the rest of startup still
            // run. Other exception types are not caught here.
            try
            {
                LicenseSession.Current.Load();
            }
            catch (HubException)
            {
            }
        }

        // The log file is capped at 20 * 1024 * 1024 = 20,971,520 bytes, rolls by day, and at most
        // 7 retained files are kept.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(
                Path.Combine(logDir, StringTable.GetString144()),
                outputTemplate: StringTable.GetString145(),
                fileSizeLimitBytes: 20 * 1024 * 1024,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 7)
            .CreateLogger();

        try
        {
            // The comparison is ordinal, so the prefix must match exactly. Output is set to UTF-8
            // without a byte order mark, so redirected output carries no preamble.
            if (args.Length > 0 && args[0].StartsWith(StringTable.GetString146(), StringComparison.Ordinal))
            {
                Console.OutputEncoding = new UTF8Encoding(false);
                // Only these four exception types are reduced to their message on stderr with exit
                // code 1. Any other type propagates to the outer catch, which also writes a fatal
                // log entry.
                try
                {
                    return await RunCommandAsync(args);
                }
                catch (Exception e) when (e is HubException or InvalidOperationException or InvalidDataException or IOException)
                {
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
            }

            // Clearing the default providers removes the console logger, which keeps stdout free
            // for the stdio transport. Log events go to the Serilog file sink instead.
            var builder = Host.CreateApplicationBuilder(args);
            builder.Logging.ClearProviders();
            builder.Services.AddSerilog();
            // A single IxtaVelServer instance is shared for the host's lifetime.
            builder.Services.AddSingleton<IxtaVelServer>();
            // The reported version is the version of the assembly that holds OpRegistry. A table
            // string is used when that version is null.
            builder.Services
                .AddMcpServer(options => options.ServerInfo = new Implementation
                {
                    Name = StringTable.GetString148(),
                    Version = typeof(OpRegistry).Assembly.GetName().Version?.ToString() ?? StringTable.GetString149(),
                })
                .WithStdioServerTransport()
                .WithToolsFromAssembly();
            // This call blocks until the host shuts down.
            await builder.Build().RunAsync();
            return 0;
        }
        catch (Exception e)
        {
            // Exceptions that reach this point are logged as fatal and their message goes to
            // stderr. This covers command-mode exceptions outside the filter above, such as an
            // out-of-range positional argument.
            Log.Fatal(e, StringTable.GetString147());
            Console.Error.WriteLine(e.Message);
            return 1;
        }
        finally
        {
            // This runs after both command mode and server mode, including after failures. The log
            // is flushed last so that events written while stopping processes still reach the
            // file.
            FfmpegProcess.KillAll();
            Log.CloseAndFlush();
        }
    }

    /// <summary>
    /// Dispatches on args[0] with a chain of equality checks, and the first match wins. Positional
    /// values in args[1] and args[2] are read without length checks. If no command matches, an
    /// error goes to stderr and the method returns 2.
    /// </summary>
    internal static async Task<int> RunCommandAsync(string[] args)
    {
        // Looks up the first occurrence of name anywhere in args, including the command and
        // positional slots, and returns the element after it. For example, with [cmd, x, flag, v],
        // NextAfter(flag) gives v. It returns null when the name is absent or is the last
        // argument.
        string? NextAfter(string name)
        {
            var index = Array.IndexOf(args, name);
            if (index < 0 || index + 1 >= args.Length)
                return null;
            return args[index + 1];
        }

        var command = args[0];

        if (command == StringTable.GetString49())
        {
            // Writes the registry documentation to the path in args[1] as UTF-8 without a byte
            // order mark. It then reports how many public entries the registry has.
            File.WriteAllText(args[1], OpRegistry.Doc(), new UTF8Encoding(false));
            Console.WriteLine($"{StringTable.GetString69()}{args[1]}{StringTable.GetString70()}{OpRegistry.Public.Count()}{StringTable.GetString71()}");
            return 0;
        }

        if (command == StringTable.GetString51())
        {
            // The render directory is found from the plan file's folder. The assets option is made
            // absolute only when it is given, and the second option is passed through unchanged.
            var renderDir = RenderLocator.FindOrThrow(Path.GetDirectoryName(Path.GetFullPath(args[1])));
            var planPath = Path.GetFullPath(args[1]);
            var assets = NextAfter(StringTable.GetString72());
            using var store = Episodes.Import(planPath, null, renderDir, assets != null ? Path.GetFullPath(assets) : null, NextAfter(StringTable.GetString73()));
            Console.WriteLine($"{store.Paths.Root}{StringTable.GetString74()}{store.CurrentRev()}");
            return 0;
        }

        if (command == StringTable.GetString52())
        {
            var renderDir = RenderLocator.FindOrThrow(args[1]);
            using var store = PlanStore.Open(args[1], null, renderDir);
            // The flag is on whenever it appears anywhere in args. The exit code is 0 only when
            // the QC result passes, so a finished export can still return 1.
            var result = await new Exporter(FfmpegLocator.FindOrThrow(null), renderDir)
                .ExportAsync(store, args.Contains(StringTable.GetString75()), null, CancellationToken.None);
            Console.WriteLine(
                $"{result.File}{StringTable.GetString76()}{result.Build.Rendered}{StringTable.GetString77()}{result.Build.Reused}{StringTable.GetString78()}" +
                $"{result.Elapsed.TotalSeconds.ToString(StringTable.GetString79())}{StringTable.GetString80()}{result.Qc.Text}");
            return result.Qc.Pass ? 0 : 1;
        }

        if (command == StringTable.GetString53())
        {
            var renderDir = RenderLocator.FindOrThrow(args[1]);
            // An explicit block disposes the store before the completion message is printed.
            using (var store = PlanStore.Open(args[1], null, renderDir))
            {
                await new Stills(FfmpegLocator.FindOrThrow(null), renderDir)
                    .SeedThumbsAsync(store, Path.GetFullPath(args[2]), CancellationToken.None);
            }
            Console.WriteLine(StringTable.GetString81());
            return 0;
        }

        if (command == StringTable.GetString55())
        {
            var context = EngineContext.Current;
            var plan = new SetupPlan(context);
            // The optional flag records a confirmation that carries the pack's Remotion version.
            // Without any recorded confirmation, the command exits with 2 before checking the
            // machine or running any step.
            if (args.Contains(StringTable.GetString82()))
                EngineChoice.XacNhan(context, StringTable.GetString83(), EngineChoice.RemotionVersionOfPack(context));
            if (!EngineChoice.DaXacNhan(context, StringTable.GetString83()))
            {
                Console.Error.WriteLine(StringTable.GetString84());
                Console.Error.WriteLine(StringTable.GetString85());
                return 2;
            }

            var check = plan.Check();
            Console.WriteLine(
                $"{StringTable.GetString86()}{check.RamGb}{StringTable.GetString87()}{check.FreeGb}{StringTable.GetString88()}{check.Cores}" +
                $"{StringTable.GetString89()}{check.EstimateMinutes}{StringTable.GetString90()}{check.Warning}");

            var lastText = StringTable.GetString91();
            // A line is printed only when the prefixed text differs from the last printed line, so
            // repeated reports of the same text produce one line.
            var progress = new Progress<SetupProgress>(p =>
            {
                var text = StringTable.GetString150() + p.Text;
                if (text != lastText)
                    Console.WriteLine(lastText = text);
            });
            // Steps run in declared order, and StepDone is checked for each one. A second run
            // therefore skips finished steps and continues with the rest.
            foreach (var step in plan.Steps)
            {
                if (plan.StepDone(step.Key))
                {
                    Console.WriteLine(StringTable.GetString92() + step.Ten + StringTable.GetString93());
                    continue;
                }
                Console.WriteLine(StringTable.GetString94() + step.Ten);
                await plan.RunAsync(step.Key, progress, CancellationToken.None);
            }

            await SampleChannel.EnsureAsync(context);
            // When Environment.ProcessPath is null, a table file name under the application base
            // directory is used instead.
            Workspace.Ensure(context, Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, StringTable.GetString95()));
            Console.WriteLine(StringTable.GetString96());
            return 0;
        }

        if (command == StringTable.GetString57())
        {
            var session = LicenseSession.Current;
            var link = await session.StartLinkAsync(CancellationToken.None);
            Console.WriteLine(link.Ma + StringTable.GetString97() + link.Url);
            // The loop waits before every check, including the first, and never waits less than
            // one second. For example, if HoiLaiSau is 5 and HetHanSau is 300, there are about 60
            // checks. Success prints the session details and returns 0. Reaching the deadline
            // returns 1.
            var deadline = DateTime.UtcNow.AddSeconds(link.HetHanSau);
            while (DateTime.UtcNow < deadline)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, link.HoiLaiSau)));
                if (await session.CheckLinkAsync(link.Ma, CancellationToken.None))
                {
                    Console.WriteLine($"{session.State}{StringTable.GetString78()}{session.Info?.GoiTen ?? StringTable.GetString98()}{StringTable.GetString78()}{session.Info?.Email}");
                    return 0;
                }
            }
            Console.Error.WriteLine(StringTable.GetString99());
            return 1;
        }

        if (command == StringTable.GetString59())
        {
            var session = LicenseSession.Current;
            // The session is refreshed only when the flag is present. Otherwise the current state
            // is printed, and a table string stands in when there is no reason blocking rendering
            // or planning.
            if (args.Contains(StringTable.GetString100()))
                await session.RefreshAsync(CancellationToken.None);
            Console.WriteLine(
                $"{session.State}{StringTable.GetString78()}{session.Info?.GoiTen}{StringTable.GetString101()}{session.Info?.VeConLai}" +
                $"{StringTable.GetString102()}{session.WhyNoRender() ?? StringTable.GetString103()}{StringTable.GetString104()}{session.WhyNoPlan() ?? StringTable.GetString103()}");
            return 0;
        }

        if (command == StringTable.GetString60())
        {
            var context = EngineContext.Current;
            // The new channel named by args[1] becomes the active channel before any mascot work.
            // The sample option and the mascot option are independent, and when both are given the
            // sample runs first.
            var channel = ChannelStore.Create(context, args[1]);
            ActiveChannel.Set(context, channel);
            var sample = NextAfter(StringTable.GetString105());
            if (sample != null)
                await ChannelMascot.UseSampleAsync(context, channel, sample, CancellationToken.None);
            var mascot = NextAfter(StringTable.GetString106());
            if (mascot != null)
            {
                var added = await ChannelMascot.AddAsync(context, channel, Path.GetFullPath(mascot), StringTable.GetString107(), Console.WriteLine, CancellationToken.None);
                Console.WriteLine(
                    $"{StringTable.GetString108()}{added.File}{StringTable.GetString109()}{(added.RigGood ? StringTable.GetString111() : StringTable.GetString110())}" +
                    $"{StringTable.GetString112()}{string.Join(StringTable.GetString97(), added.Colors)}");
            }
            Console.WriteLine(channel.Dir);
            return 0;
        }

        if (command == StringTable.GetString58())
        {
            var context = EngineContext.Current;
            // First throws InvalidOperationException when no channel has the name in args[1]. That
            // exception is in Main's filter, so it ends as a message on stderr with exit 1.
            var channel = ChannelStore.List(context).First(c => c.Name == args[1]);
            ActiveChannel.Set(context, channel);
            var episodeDir = channel.EpisodeDir(args[2]);
            // The episode folder is created before the script is saved into it. The voice option
            // is made absolute before the episode is built from it.
            Directory.CreateDirectory(episodeDir);
            EpisodeSteps.SaveScript(episodeDir, EpisodeSteps.ReadScriptFile(NextAfter(StringTable.GetString113())));
            await NewEpisode.FromVoiceAsync(
                ChannelRuntime.Ensure(context, channel),
                episodeDir,
                Path.GetFullPath(NextAfter(StringTable.GetString114())),
                Console.WriteLine,
                CancellationToken.None,
                false);
            Console.WriteLine(episodeDir);
            return 0;
        }

        if (command == StringTable.GetString61())
        {
            var context = EngineContext.Current;
            var episodeDir = Path.GetFullPath(args[1]);
            // The channel is derived from the episode folder itself. A new plan is created when
            // the store has none, otherwise the existing plan is replaced, and either way the
            // resulting revision is printed.
            var channel = ChannelStore.OfEpisode(episodeDir);
            var renderDir = ChannelRuntime.Ensure(context, channel);
            var planJson = await PlanClient.SuKienAsync(renderDir, channel, Path.GetFileName(episodeDir), Console.WriteLine, CancellationToken.None);
            using var store = PlanStore.Open(episodeDir, null, renderDir);
            Console.WriteLine(!store.Exists
                ? $"{StringTable.GetString115()}{store.Create(planJson, StringTable.GetString116(), null).Rev}"
                : $"{StringTable.GetString115()}{store.Replace(planJson, StringTable.GetString116(), StringTable.GetString117()).Rev}");
            return 0;
        }

        if (command == StringTable.GetString63())
        {
            var context = EngineContext.Current;
            // This Load is not wrapped, unlike the one in Main. A HubException here ends the
            // command through Main's filter with exit 1.
            LicenseSession.Current.Load();
            var clock = Stopwatch.StartNew();
            var lastText = StringTable.GetString91();
            await EngineHost.EnsureSiteAsync(context, new Progress<SetupProgress>(p =>
            {
                if (p.Text != lastText)
                    Console.WriteLine(lastText = p.Text);
            }), CancellationToken.None);
            // The elapsed time covers only the EnsureSiteAsync call.
            Console.WriteLine($"{StringTable.GetString118()}{clock.Elapsed.TotalSeconds.ToString(StringTable.GetString119())}{StringTable.GetString120()}");
            return 0;
        }

        if (command == StringTable.GetString62())
        {
            var planPath = Path.GetFullPath(args[1]);
            var renderDir = RenderLocator.FindOrThrow(planPath);
            using var store = PlanStore.Open(planPath, null, renderDir);
            var doc = store.Load();
            // Only the first item of the bundle result is used.
            var bundle = (await new SceneRender(FfmpegLocator.FindOrThrow(null), renderDir).BundleAsync(CancellationToken.None)).Item1;
            // The process id in the file name keeps concurrent runs from sharing one props file.
            var propsFile = Path.Combine(Path.GetTempPath(), $"{StringTable.GetString121()}{Environment.ProcessId}{StringTable.GetString122()}");
            // The document root is deep-cloned so the loaded node is not re-parented into the new
            // object. The props JSON wraps that clone under a single key.
            File.WriteAllText(propsFile, new JsonObject { [StringTable.GetString123()] = doc.Root.DeepClone() }.ToJsonString());
            // When no output option is given, the file goes into the store's folder under a table
            // file name.
            var output = NextAfter(StringTable.GetString124()) ?? Path.Combine(store.Paths.Dir, StringTable.GetString125());
            var clock = Stopwatch.StartNew();
            await NodeTool.RunAsync(NodeTool.Remotion(renderDir, new[]
            {
                StringTable.GetString126(), bundle,
                StringTable.GetString127(), output,
                StringTable.GetString128(), StringTable.GetString129() + propsFile,
                StringTable.GetString130(), StringTable.GetString131(),
                StringTable.GetString132(), StringTable.GetString133(),
                StringTable.GetString134(), StringTable.GetString135(),
                StringTable.GetString136(),
            }), null, CancellationToken.None);
            // The props file is removed once the render call returns.
            File.Delete(propsFile);
            Console.WriteLine($"{StringTable.GetString137()}{clock.Elapsed.TotalSeconds.ToString(StringTable.GetString119())}{StringTable.GetString138()}{output}");
            return 0;
        }

        if (command == StringTable.GetString64())
        {
            // Both the script option and the voice option are required. If either is missing, a
            // usage message goes to stderr and the method returns 2.
            var script = args.Length >= 2 ? NextAfter(StringTable.GetString113()) : null;
            var voice = script != null ? NextAfter(StringTable.GetString114()) : null;
            if (script == null || voice == null)
            {
                Console.Error.WriteLine(StringTable.GetString139());
                return 2;
            }
            Console.WriteLine(await NewEpisode.RunAsync(
                RenderLocator.FindOrThrow(Path.GetDirectoryName(Path.GetFullPath(script))),
                args[1],
                Path.GetFullPath(script),
                Path.GetFullPath(voice),
                Console.WriteLine,
                CancellationToken.None,
                false));
            return 0;
        }

        if (command == StringTable.GetString65())
        {
            // This and the following request branches open the store at args[1], with a render
            // directory found from the same path. Each prints the text that its builder returns
            // and disposes the store when the branch ends.
            using var store = PlanStore.Open(args[1], null, RenderLocator.FindOrThrow(args[1]));
            Console.WriteLine(DienRequest.Write(store, args[2]));
            return 0;
        }

        if (command == StringTable.GetString66())
        {
            using var store = PlanStore.Open(args[1], null, RenderLocator.FindOrThrow(args[1]));
            Console.WriteLine(SuKienRequests.MatThan(store));
            return 0;
        }

        if (command == StringTable.GetString67())
        {
            using var store = PlanStore.Open(args[1], null, RenderLocator.FindOrThrow(args[1]));
            Console.WriteLine(SuKienRequests.PhanCanh(store));
            return 0;
        }

        if (command == StringTable.GetString50())
        {
            using var store = PlanStore.Open(args[1], null, RenderLocator.FindOrThrow(args[1]));
            Console.WriteLine(SuKienRequests.Nguon(store));
            return 0;
        }

        if (command == StringTable.GetString68())
        {
            using var store = PlanStore.Open(args[1], null, RenderLocator.FindOrThrow(args[1]));
            Console.WriteLine(SuKienRequests.AnhThat(store));
            return 0;
        }

        if (command == StringTable.GetString56())
        {
            // This branch opens no store and passes the current working directory along with
            // args[1].
            Console.WriteLine(SuKienRequests.HoSo(Directory.GetCurrentDirectory(), args[1]));
            return 0;
        }

        if (command == StringTable.GetString54())
        {
            using var store = PlanStore.Open(args[1], null, RenderLocator.FindOrThrow(args[1]));
            Console.WriteLine(GfxRequest.Write(store, args[2]));
            return 0;
        }

        // An unknown command returns 2, which keeps it apart from the exit code 1 used for runtime
        // failures.
        Console.Error.WriteLine(StringTable.GetString140() + args[0] + StringTable.GetString141());
        return 2;
    }
}
