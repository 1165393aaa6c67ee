using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Tests;

/// <summary>A small web site served on 127.0.0.1 by the test itself; the handler answers each request.</summary>
public sealed class TestSite : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Func<HttpListenerRequest, HttpListenerResponse, string?> _handler;

    public string Root { get; }

    /// <summary>The handler sets status and headers and returns the body (null for none).</summary>
    public TestSite(Func<HttpListenerRequest, HttpListenerResponse, string?> handler)
    {
        _handler = handler;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Root = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Root);
        _listener.Prefixes.Add($"http://localhost:{port}/");
        _listener.Start();
        _ = Task.Run(Loop);
    }

    /// <summary>Pages by path; a missing path answers 404.</summary>
    public TestSite(Dictionary<string, string> pages) : this((req, res) =>
    {
        if (pages.TryGetValue(req.Url!.PathAndQuery, out var body))
        {
            res.ContentType = req.Url.AbsolutePath.EndsWith(".txt") ? "text/plain" : req.Url.AbsolutePath.EndsWith(".xml") ? "application/xml" : "text/html; charset=utf-8";
            return body;
        }
        res.StatusCode = 404;
        return "not found";
    })
    { }

    private async Task Loop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch { return; }
            _ = Task.Run(() =>
            {
                try
                {
                    var body = _handler(ctx.Request, ctx.Response);
                    if (body != null)
                    {
                        var bytes = Encoding.UTF8.GetBytes(body);
                        ctx.Response.ContentLength64 = bytes.Length;
                        ctx.Response.OutputStream.Write(bytes);
                    }
                    ctx.Response.Close();
                }
                catch { }
            });
        }
    }

    public void Dispose() => _listener.Close();
}

/// <summary>An IHttpClientFactory whose clients' handler answers in-process.</summary>
public sealed class FakeHttpClientFactory(Func<HttpRequestMessage, HttpResponseMessage> answer) : IHttpClientFactory
{
    public List<HttpRequestMessage> Requests { get; } = new();

    private Func<HttpRequestMessage, HttpResponseMessage> Answer { get; } = answer;

    public HttpClient CreateClient(string name) => new(new Handler(this));

    private sealed class Handler(FakeHttpClientFactory owner) : HttpMessageHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Content != null)
            {
                await request.Content.LoadIntoBufferAsync();
            }
            lock (owner.Requests) { owner.Requests.Add(request); }
            return owner.Answer(request);
        }
    }
}
