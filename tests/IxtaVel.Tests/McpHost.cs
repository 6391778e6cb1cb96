using System.IO.Pipelines;
using System.Text.Json;
using IxtaVel.Mcp;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace IxtaVel.Tests;

/// <summary>
/// The tool server as Main registers it (IxtaVelServer, the tools of the program's assembly), over a
/// pair of in-memory pipes in place of stdio, with an MCP client on the other end.
/// </summary>
internal sealed class McpHost : IAsyncDisposable
{
    readonly IHost host;
    public McpClient Client { get; private set; } = null!;

    McpHost(IHost host) => this.host = host;

    public static async Task<McpHost> StartAsync()
    {
        Pipe toServer = new(), toClient = new();
        var builder = Host.CreateApplicationBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<IxtaVelServer>();
        builder.Services
            .AddMcpServer(options => options.ServerInfo = new Implementation { Name = "test", Version = "0" })
            .WithStreamServerTransport(toServer.Reader.AsStream(), toClient.Writer.AsStream())
            .WithToolsFromAssembly(typeof(IxtaVelServer).Assembly);
        var mcp = new McpHost(builder.Build());
        await mcp.host.StartAsync();
        mcp.Client = await McpClient.CreateAsync(new StreamClientTransport(toServer.Writer.AsStream(), toClient.Reader.AsStream()));
        return mcp;
    }

    /// <summary>Calls a tool; returns its text and whether the server flagged it as an error.</summary>
    public async Task<(string Text, bool Error)> CallAsync(string tool, object args)
    {
        var dict = JsonSerializer.SerializeToElement(args).EnumerateObject().ToDictionary(p => p.Name, p => (object?)p.Value);
        var result = await Client.CallToolAsync(tool, dict);
        return (string.Concat(result.Content.OfType<TextContentBlock>().Select(c => c.Text)), result.IsError == true);
    }

    public async ValueTask DisposeAsync()
    {
        await Client.DisposeAsync();
        await host.StopAsync();
        host.Dispose();
    }
}
