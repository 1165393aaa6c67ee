using System.Text.Json;
using WC.Data.Entities;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Models.WebScanner;
using WebCrawler.Services;

// The crawler keeps its databases under the current directory and its scanner state in a static
// class, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Crawler;

/// <summary>
/// The crawler's services joined as the program's locator joins them, with the project databases
/// in a temporary current directory.
/// </summary>
public sealed class CrawlerHost : IDisposable
{
    private readonly string _previousDirectory = Environment.CurrentDirectory;

    public string Directory { get; } = Path.Combine(Path.GetTempPath(), "crawler-tests-" + Guid.NewGuid());
    public IHttpClientFactory HttpClientFactory { get; } = new RedirectlessHttpClientFactory();
    public DataService Data { get; }
    public SettingService Setting { get; }
    public RobotsService Robots { get; }
    public AlertService Alerts { get; }
    public LicenseService License { get; }
    public ProjectService Project { get; }

    /// <summary>The scanner's counters after the last crawl: all, executed, internal, external, redirects, files, errors.</summary>
    public int[] Counters { get; } = new int[7];

    public CrawlerHost()
    {
        System.IO.Directory.CreateDirectory(Directory);
        Environment.CurrentDirectory = Directory;
        var json = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        Data = new DataService();
        Setting = new SettingService(Data, HttpClientFactory, json);
        Robots = new RobotsService(Setting, HttpClientFactory);
        Alerts = new AlertService(Setting, Data);
        License = new LicenseService(Setting, HttpClientFactory, Data);
        Project = new ProjectService(Setting, Robots, Alerts, License, Data);
    }

    /// <summary>
    /// Adds the project row, its database and its first settings, as opening a new project does
    /// (SettingService.Load itself runs DataService.Init, whose schema prompt needs WPF).
    /// </summary>
    public async Task OpenProject(string url)
    {
        var project = new Project { Id = Guid.NewGuid(), Name = url };
        Data.ApplicationDbContext.Projects.Add(project);
        await Data.ApplicationDbContext.SaveChangesAsync();
        await Data.ProjectDbContextFactory(project.Id, db => db.Database.EnsureCreatedAsync());
        var uri = new Uri(url);
        Setting.Settings = new SettingModel { Id = project.Id, Website = { Url = url, Domain = uri.Host, Protocol = uri.Scheme, Uri = uri } };
        await Setting.Save();
    }

    /// <summary>Reads robots.txt and crawls the opened project's site, as the indexing dialog does.</summary>
    public async Task<WebScannerModel> Crawl()
    {
        await Robots.Load();
        var scanner = new WebScannerModel { Settings = Setting.Settings };
        using var client = HttpClientFactory.CreateClient("HttpClient-2");
        client.Timeout = TimeSpan.FromMilliseconds(Setting.Settings.Scanner.Timeout);
        Array.Clear(Counters);
        AppState.ScannerRunning();
        try
        {
            await Project.RunScanner(client, scanner, (_, a, b, c, d, e, f, g) =>
            {
                // The counters only grow; the callback runs on several tasks at once.
                lock (Counters)
                {
                    int[] now = [a, b, c, d, e, f, g];
                    for (int i = 0; i < now.Length; i++) Counters[i] = Math.Max(Counters[i], now[i]);
                }
            });
        }
        finally
        {
            AppState.ScannerStopped();
        }
        return scanner;
    }

    public void Dispose()
    {
        Data.ApplicationDbContext.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Environment.CurrentDirectory = _previousDirectory;
        try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
    }

    private sealed class RedirectlessHttpClientFactory : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(new HttpClientHandler { AllowAutoRedirect = false });
    }
}
