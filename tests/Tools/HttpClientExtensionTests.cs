/*
 * Tests the GetByAttempt and GetByAttemptAsync extensions of HttpClient against a local TestSite
 * and a closed port. A non-success status still comes back as a response; the tests expect null
 * when no attempt gets an answer.
 */
using System.Net;
using System.Net.Sockets;
using Tools.Extensions;

namespace Tests.Tools;

public class HttpClientExtensionTests
{
    [Fact]
    public async Task ReturnsTheResponseFromTheSite()
    {
        using var site = new TestSite(new Dictionary<string, string> { ["/"] = "home" });
        using var client = new HttpClient();

        using var sync = client.GetByAttempt(site.Root, 1);
        Assert.Equal(HttpStatusCode.OK, sync!.StatusCode);
        using var async = await client.GetByAttemptAsync(site.Root + "missing", 2);
        Assert.Equal(HttpStatusCode.NotFound, async!.StatusCode);
        using var withToken = await client.GetByAttemptAsync(site.Root, 1, CancellationToken.None);
        Assert.Equal("home", await withToken!.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ReturnsNullWhenEveryAttemptFails()
    {
        // Binding port 0 lets the OS pick a free port; stopping the listener leaves a port that
        // refuses connections.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var closed = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var client = new HttpClient();

        Assert.Null(client.GetByAttempt(closed, 2));
        Assert.Null(await client.GetByAttemptAsync(closed, 2));
        // An already cancelled token yields null instead of throwing.
        Assert.Null(await client.GetByAttemptAsync(closed, 3, new CancellationToken(true)));
        // Zero attempts also yields null.
        Assert.Null(await client.GetByAttemptAsync(closed, 0));
    }
}
