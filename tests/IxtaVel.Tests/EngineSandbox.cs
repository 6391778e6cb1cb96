using System.Net;
using System.Net.Sockets;
using SelviVan.Engine;
using SelviVan.Hub;
using SelviVan.Workspace;

namespace IxtaVel.Tests;

// The engine's context, the licence session and the hub address are process-wide, so the tests that
// set them run one at a time, apart from the rest.
[CollectionDefinition(EngineSandbox.Collection, DisableParallelization = true)]
public sealed class EngineCollection;

/// <summary>
/// A machine, user and (for customer mode) engine folder of its own, set through the settings the
/// engine reads, with a fresh licence session and a hub address where nothing listens.
/// </summary>
internal sealed class EngineSandbox : IDisposable
{
    public const string Collection = "engine";
    static readonly string[] Settings = [ChannelPaths.EnvEngineDir, ChannelPaths.EnvHome, ChannelPaths.EnvUserDir, HubConfig.HubEnv];
    readonly Dictionary<string, string?> saved = Settings.ToDictionary(s => s, Environment.GetEnvironmentVariable);

    public string Root { get; } = Directory.CreateTempSubdirectory("ixtavel-engine-").FullName;
    public EngineContext Context { get; }

    public EngineSandbox(bool customer, string? hub = null)
    {
        Environment.SetEnvironmentVariable(ChannelPaths.EnvHome, Path.Combine(Root, "machine"));
        Environment.SetEnvironmentVariable(ChannelPaths.EnvUserDir, Path.Combine(Root, "user"));
        string? engine = null;
        if (customer)
        {
            engine = Directory.CreateDirectory(Path.Combine(Root, "engine")).FullName;
            File.WriteAllText(Path.Combine(engine, EngineContext.EngineFile), """{"version":"1.0.0","buildKey":"test"}""");
        }
        Environment.SetEnvironmentVariable(ChannelPaths.EnvEngineDir, engine);
        Environment.SetEnvironmentVariable(HubConfig.HubEnv, hub ?? HubAt($"http://127.0.0.1:{FreePort()}/"));
        Context = EngineContext.Current = EngineContext.Detect();
        LicenseSession.Current = new LicenseSession(Context, HubConfig.Current);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// A hub address under a path: the hub's paths are hidden text, here one character without its
    /// leading slash, which needs a path before it to make an address.
    /// </summary>
    public static string HubAt(string root) => root + "hub";

    /// <summary>The render project's folder under <paramref name="root"/>, as RenderLocator finds one.</summary>
    public static string RenderProject(string root)
    {
        var render = Directory.CreateDirectory(Path.Combine(root, SelviVan.Plan.RenderLocator.Project)).FullName;
        File.WriteAllText(Path.Combine(render, SelviVan.Plan.RenderLocator.Package), "{}");
        return render;
    }

    /// <summary>A channel folder as the exchange sees one: a folder with its kenh.json.</summary>
    public string ChannelDir(string name)
    {
        var dir = Directory.CreateDirectory(Path.Combine(Context.ChannelsDir, name)).FullName;
        File.WriteAllText(Path.Combine(dir, ChannelStore.FileName), $$"""{"ma":"{{name}}","ten":"{{name}}"}""");
        return dir;
    }

    /// <summary>Runs a typed command as Program does: its exit code or what it threw, and what it printed.</summary>
    public static async Task<(int Code, string Out, string Err, Exception? Thrown)> RunAsync(params string[] args)
    {
        TextWriter stdout = Console.Out, stderr = Console.Error;
        StringWriter o = new(), e = new();
        Console.SetOut(o);
        Console.SetError(e);
        try { return (await App.Cli.Program.RunCommandAsync(args), o.ToString(), e.ToString(), null); }
        catch (Exception ex) { return (-1, o.ToString(), e.ToString(), ex); }
        finally { Console.SetOut(stdout); Console.SetError(stderr); }
    }

    public void Dispose()
    {
        foreach (var (name, value) in saved) Environment.SetEnvironmentVariable(name, value);
        EngineContext.Current = EngineContext.Detect();
        LicenseSession.Current = new LicenseSession(EngineContext.Current, HubConfig.Current);
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}

/// <summary>
/// node on PATH under the Windows name NodeTool starts, and, given a render folder, the render
/// project's runner there (its name is hidden text) as the script the test passes; PATH comes back
/// on dispose. Tests that use it run in the engine collection, apart from those that need no node.
/// </summary>
internal sealed class NodeOnPath : IDisposable
{
    readonly string? path = Environment.GetEnvironmentVariable("PATH");
    readonly string bin = Directory.CreateTempSubdirectory("ixv-node").FullName;

    public NodeOnPath(string? renderDir = null, string? runner = null)
    {
        var node = (path ?? "").Split(Path.PathSeparator).Select(d => Path.Combine(d, "node")).First(File.Exists);
        File.CreateSymbolicLink(Path.Combine(bin, "node.exe"), node);
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        if (renderDir != null) File.WriteAllText(Path.Combine(renderDir, Resources.StringTable.ge()), runner);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", path);
        Directory.Delete(bin, true);
    }
}
