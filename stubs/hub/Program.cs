// Stand-in for the maker's hub (the licence, sign-in, plan, voice and billing server that
// SelviVan's HubClient calls). The real hub is not part of this repository. This one listens on
// 127.0.0.1 at the port given as its only argument and refuses every call the same way: HTTP 403
// with a JSON error body, which HubClient turns into a HubException. It seals nothing and opens
// nothing. Point the program at it with IXTAVEL_HUB=http://127.0.0.1:<port>.
using System.Net;
using System.Text;

if (args.Length != 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: HubStub <port>");
    return 2;
}

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"hub stand-in listening on http://127.0.0.1:{port}/");

var body = Encoding.UTF8.GetBytes("""{"error":"This hub is a stand-in: every call is refused."}""");
while (true)
{
    var context = await listener.GetContextAsync();
    context.Response.StatusCode = 403;
    context.Response.ContentType = "application/json";
    context.Response.ContentLength64 = body.Length;
    await context.Response.OutputStream.WriteAsync(body);
    context.Response.Close();
}
