using System.Collections.Concurrent;
using System.Collections.Frozen;
using WebCrawler.Models;
using WebCrawler.Models.Project;
using WebCrawler.Models.WebScanner;
using WebCrawler.Tools;

namespace Tests.Crawler;

public class RedirectTreeTests
{
    private const string Root = "http://127.0.0.1:8080";
    private const string Ext = "http://localhost:8081";

    // Hops as RunScanner records them: keyed by the absolute address, the chain's last page with no Location.
    private static readonly (string Path, string? Location, int Status)[] Hops =
    [
        (Root + "/old", Root + "/mid", 301), (Root + "/mid", Root + "/new", 302), (Root + "/new", null, 200),
        (Root + "/a", Root + "/b", 302), (Root + "/b", Root + "/a", 301),
        (Ext + "/x", Ext + "/y", 307), (Ext + "/y", null, 404),
    ];

    // Redirecting pages as the scanner keeps them (internal ones by local path) and the URL ids that lead to each.
    private static readonly (int Id, string Url, int Status, int[] UrlIds)[] PageRows =
    [
        (1, "/old", 301, [1, 2]), (2, "/new", 200, [3]), (3, "/a", 302, [4]), (4, "/b", 301, [5]),
        (5, "/gone", 308, [6]), (6, Ext + "/x", 307, [7, 99]),
    ];

    private static readonly SettingModel Settings = new() { Website = { Url = Root } };

    [Fact]
    public void BuildsChainsForTheScanner()
    {
        var scanner = new WebScannerModel
        {
            Settings = Settings,
            RedirectDictionary = new ConcurrentDictionary<string, WebScannerRedirectItemModel>(Hops.ToDictionary(
                x => x.Path, x => new WebScannerRedirectItemModel { Path = x.Path, Location = x.Location, StatusCode = x.Status })),
            UrlStorage = Enumerable.Range(1, 7).ToFrozenDictionary(x => x, x => new WebScannerStorageOriginalUrlModel { Id = x }),
            Pages = PageRows.Select(p => new WebScannerPageModel
            {
                Id = p.Id, UrlNormalized = p.Url, StatusCode = p.Status, IsInternal = !p.Url.StartsWith("http"),
                UrlOriginals = new(p.UrlIds.Where(x => x != 99).ToDictionary(x => x, x => new WebScannerStorageOriginalUrlModel { Id = x })),
            }).ToArray(),
        };

        var tree = scanner.BuildTreeRedirects(Settings);

        Check(tree.Select(x => (x.UrlId, x.Id, x.Pathway.Select(p => (p.Path, p.StatusCode)), x.EndPoint.Path)));
    }

    [Fact]
    public void BuildsChainsForTheLoadedProject()
    {
        var project = new ProjectModel
        {
            RedirectDictionary = Hops.ToFrozenDictionary(
                x => x.Path, x => new ProjectRedirectItemModel { Path = x.Path, Location = x.Location, StatusCode = x.Status }),
            UrlDictionary = Enumerable.Range(1, 7).ToFrozenDictionary(x => x, x => new ProjectUrlModel { Id = x, Path = "/link" + x, NoFollow = x == 4 }),
            Pages = PageRows.Select(p => new ProjectPageModel
            {
                Id = p.Id, UrlNormalized = p.Url, StatusCode = p.Status, IsInternal = !p.Url.StartsWith("http"), UrlOriginalIdArray = p.UrlIds,
                RobotsRulesProhibitsIndexing = p.Id == 3 ? new() { ["*"] = "/a" } : null,
            }).ToArray(),
        };

        var tree = project.BuildTreeRedirects(Settings);

        Check(tree.Select(x => (x.UrlId, x.Id, x.Pathway.Select(p => (p.Path, p.StatusCode)), x.EndPoint.Path)));
        var a = tree.Single(x => x.UrlId == 4);
        Assert.Equal(("/link4", "nofollow", "robots.txt (*)"), (a.UrlOriginal, a.Rel, a.WhoProhibitsIndexing));
        Assert.Null(tree.Single(x => x.UrlId == 5).Rel);
    }

    private static void Check(IEnumerable<(int UrlId, int PageId, IEnumerable<(string Path, int Status)> Pathway, string EndPoint)> tree)
    {
        var rows = tree.ToDictionary(x => x.UrlId, x => $"{x.PageId}: {string.Join(" > ", x.Pathway.Select(p => $"{p.Path} {p.Status}"))} | {x.EndPoint}");
        // One row per original URL of a redirecting page; URL id 99 is not in the URL table.
        Assert.Equal([1, 2, 4, 5, 6, 7], rows.Keys.Order());
        // A chain runs hop by hop to its last page; every original URL of the page gets it.
        Assert.Equal($"1: {Root}/old 301 > {Root}/mid 302 > {Root}/new 200 | {Root}/new", rows[1]);
        Assert.Equal(rows[1], rows[2]);
        // A loop is cut where it comes back.
        Assert.Equal($"3: {Root}/a 302 > {Root}/b 301 | {Root}/b", rows[4]);
        Assert.Equal($"4: {Root}/b 301 > {Root}/a 302 | {Root}/a", rows[5]);
        // A redirect with no recorded hop (no Location) gets the placeholder.
        Assert.Equal("5: Не удалось построить путь 0 | Не удалось построить путь", rows[6]);
        Assert.Equal($"6: {Ext}/x 307 > {Ext}/y 404 | {Ext}/y", rows[7]);
    }
}
