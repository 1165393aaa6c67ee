using System.Net;
using System.Text;
using System.Text.Json;
using WebCrawler.Services;

namespace Tests.Crawler;

public class VendorApiTests
{
    // As src/ViewModelLocator.cs registers them.
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All),
        WriteIndented = true
    };

    [Fact]
    public async Task GetsTheNewsAndNullWhenTheServerFails()
    {
        var status = HttpStatusCode.OK;
        var http = new FakeHttpClientFactory(_ => new HttpResponseMessage(status)
        {
            Content = new StringContent("""{"data":[{"displayUrl":"http://127.0.0.1/news/1"},{"displayUrl":"http://127.0.0.1/news/2"}]}""", Encoding.UTF8, "application/json")
        });
        var news = new NewsService(http, Json);

        Assert.Equal(["http://127.0.0.1/news/1", "http://127.0.0.1/news/2"], (await news.GetNewsList()).Select(x => x.DisplayUrl));
        var request = Assert.Single(http.Requests);
        Assert.Equal((HttpMethod.Get, "https://api.vendor.example/News/GetNewsForMainPage"), (request.Method, request.RequestUri!.AbsoluteUri));

        status = HttpStatusCode.InternalServerError;
        Assert.Null(await news.GetNewsList());
    }

    [Fact]
    public async Task SendsTheNewProjectAndStaysSilentWhenTheServerFails()
    {
        using var host = new CrawlerHost();
        host.Setting.Settings.Website.Url = "http://127.0.0.1:5000";
        var fail = false;
        var http = new FakeHttpClientFactory(_ => fail ? throw new HttpRequestException("down") : new HttpResponseMessage(HttpStatusCode.OK));
        var feedback = new FeedbackService(host.Setting, http, host.License);

        Assert.Null(await AsyncVoid.Run(feedback.SendAddNewProject));
        var request = Assert.Single(http.Requests);
        Assert.Equal((HttpMethod.Post, "https://api.vendor.example/Feedback/AddNewProject"), (request.Method, request.RequestUri!.AbsoluteUri));
        using var body = JsonDocument.Parse(await request.Content!.ReadAsStringAsync());
        Assert.Equal(0, body.RootElement.GetProperty("key").GetInt64()); // no confirmed licence
        Assert.Equal("http://127.0.0.1:5000", body.RootElement.GetProperty("projectName").GetString());

        fail = true;
        Assert.Null(await AsyncVoid.Run(feedback.SendAddNewProject));
        Assert.Equal(2, http.Requests.Count);
    }

    /// <summary>
    /// Runs an async void call to its end and returns what it let escape (xunit drops that for a
    /// Task test): the builder posts the escaping exception here, then reports completion.
    /// </summary>
    private sealed class AsyncVoid : SynchronizationContext
    {
        private readonly TaskCompletionSource _done = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private int _pending;
        private Exception? _error;

        public override void OperationStarted() => Interlocked.Increment(ref _pending);
        public override void OperationCompleted() { if (Interlocked.Decrement(ref _pending) == 0) _done.TrySetResult(); }
        public override void Post(SendOrPostCallback d, object? state) { try { d(state); } catch (Exception e) { _error = e; } }

        public static async Task<Exception?> Run(Action call)
        {
            var context = new AsyncVoid();
            var previous = Current;
            SetSynchronizationContext(context);
            try { call(); } finally { SetSynchronizationContext(previous); }
            await context._done.Task.WaitAsync(TimeSpan.FromSeconds(10));
            return context._error;
        }
    }
}
