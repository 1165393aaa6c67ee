/*
 * Tests the crawler's content checks from crawl to display. A local site serves one case of each
 * check, the crawl runs, and the checks run with an HTTP client; the results are then compared per
 * page, per sitemap URL and globally. The first test also writes the crawl to the project database
 * as the indexing step does and reloads it as opening a project does. It then checks that the
 * reloaded alerts, the alert tree and the page, redirect and internal URL filters match what was
 * checked. The helpers must run in that order (crawl and check, save, load), since loading reads
 * only what the save wrote.
 */
using WC.Data.Entities;
using WebCrawler.Models;
using WebCrawler.Models.MainWindow;
using WebCrawler.Models.WebScanner;
using WebCrawler.Tools;

namespace Tests.Crawler;

public class AlertTests
{
    /// <summary>
    /// A site served as "localhost" with one case of each check on its own page; 127.0.0.1 on the
    /// same port stands for another host.
    /// </summary>
    internal static TestSite CheckSite() => new((req, res) =>
    {
        // The project is opened under "localhost" (see CrawlAndCheck), so links written with
        // "other" point to a different host on the same server.
        string l = $"http://localhost:{req.Url!.Port}", other = $"http://127.0.0.1:{req.Url.Port}";
        static string Html(string head, string body) => $"<html><head>{head}</head><body>{body}</body></html>";
        // Every page built with P has a title, a description and one h1, so it differs from a
        // complete page only by the head or body passed in.
        static string P(string name, string head = "", string body = "") =>
            Html($"<title>Page {name} of the test site for the checks</title><meta name=\"description\" content=\"About page {name}\">{head}", $"<h1>Heading {name}</h1>{body}");
        // Sets the status and Location header and returns null as the body.
        string Redirect(int code, string to) { res.StatusCode = code; res.RedirectLocation = to; return null; }
        // Entries go in unescaped and as given, so a relative entry such as "a-rel" reaches the
        // crawler as written.
        string Loc(params string[] urls) => "<?xml version=\"1.0\"?><urlset>" + string.Concat(urls.Select(x => $"<url><loc>{x}</loc></url>")) + "</urlset>";
        res.ContentType = "text/html; charset=utf-8";
        switch (req.Url.AbsolutePath)
        {
            // Home links each case path once so that every case is crawled; /a is linked a second
            // time with rel="nofollow", and only one of the two images has an alt text.
            case "/":
                return P("home", "", string.Concat(new[] { "a", "b", "c", "d", "e", "f", "g", "h", "p", "q", "noindex", "old", "broken", "missing" }.Select(x => $"<a href=\"/{x}\">{x}</a>"))
                    + "<a href=\"/a\" rel=\"nofollow\">a</a><img src=\"/logo.png\" alt=\"logo\"><img src=\"/photo.png\">");
            case "/a": return Html("", "no title, description or h1");
            // Both pages carry "word0 word1 … word99", so they match each other in full.
            case "/b" or "/c": // the same long text too, for the page comparisons
                return Html("<title>The same title on two pages of the site</title><meta name=\"description\" content=\"The same description\">",
                    "<h1>Same</h1><p>" + string.Join(" ", Enumerable.Range(0, 100).Select(i => "word" + i)) + "</p>");
            // Only /q carries the canonical link, pointing to /p; the test expects neither page to
            // get any of its page codes.
            case "/p" or "/q": // a duplicate whose canonical names the page it repeats
                return Html($"<title>A page and its copy with a canonical link</title><meta name=\"description\" content=\"Page and copy\">{(req.Url.AbsolutePath == "/q" ? $"<link rel=\"canonical\" href=\"{l}/p\">" : "")}", "<h1>Page or copy</h1>");
            // Two titles, two canonical links to different pages and two h1 headings on one page.
            case "/d": return Html($"<title>One</title><title>Two</title><link rel=\"canonical\" href=\"{l}/\"><link rel=\"canonical\" href=\"{l}/a\"><meta name=\"description\" content=\"About d\">", "<h1>x</h1><h1>y</h1>");
            // A relative canonical; /f points to the other host, /g to the start of a redirect
            // chain and /h to a 404 page.
            case "/e": return P("e", "<link rel=\"canonical\" href=\"/a\">");
            case "/f": return P("f", $"<link rel=\"canonical\" href=\"{other}/\">");
            case "/g": return P("g", $"<link rel=\"canonical\" href=\"{l}/old\">");
            case "/h": return P("h", $"<link rel=\"canonical\" href=\"{l}/missing\">");
            // Marked noindex both by header and by meta tag, and disallowed in robots.txt for one
            // named agent only.
            case "/noindex":
                res.AddHeader("X-Robots-Tag", "noindex");
                return P("noindex", "<meta name=\"robots\" content=\"noindex\">");
            case "/new": return P("new");
            // /old takes two hops (301 to /mid, then 302 to /new); /broken takes one 301 to /gone,
            // which falls to the 404 default.
            case "/old": return Redirect(301, "/mid");
            case "/mid": return Redirect(302, "/new");
            case "/broken": return Redirect(301, "/gone");
            case "/robots.txt":
                res.ContentType = "text/plain";
                // "*" may fetch everything, so robots.txt blocks no page of this crawl; the
                // sitemap line names the localhost address.
                return $"User-agent: *\nAllow: /\nUser-agent: Googlebot\nDisallow: /noindex\nSitemap: {l}/sitemap.xml";
            case "/sitemap.xml":
                res.ContentType = "application/xml";
                // One entry per sitemap case; the first test expects a code for each of them
                // except /new.
                return Loc($"{l}/new", $"{l}/missing", $"{l}/old", $"{other}/", "a-rel", $"{l}/noindex");
            // Every path not named above, /missing and /gone among them, is a 404.
            default:
                res.StatusCode = 404;
                return "not found";
        }
    });

    /// <summary>Crawls the check site and runs the checks with the crawl's client, as the indexing dialog does.</summary>
    internal static async Task<WebScannerModel> CrawlAndCheck(CrawlerHost host, TestSite site)
    {
        await host.OpenProject(site.Root.Replace("127.0.0.1", "localhost").TrimEnd('/'));
        var scanner = await host.Crawl();
        // The redirect tree is built from the finished crawl and the settings before CheckProject
        // is given the scanner.
        scanner.TreeRedirects = TreeRedirectBuilder.BuildTreeRedirects(scanner, host.Setting.Settings);
        using var client = host.HttpClientFactory.CreateClient("HttpClient-2");
        // All six progress callbacks are no-ops; results are read afterwards from
        // host.Alerts.AlertDictionary.
        await host.Alerts.CheckProject(scanner, () => { }, (_, _, _) => { }, () => { }, (_, _, _) => { }, () => { }, (_, _, _) => { }, client);
        return scanner;
    }

    /// <summary>Writes the crawl's rows as IndexingWindowViewModel.RunAsync does (it touches WPF, so its mapping is copied here).</summary>
    internal static Task SaveAsScanner(CrawlerHost host, WebScannerModel scanner) => host.Data.ProjectDbContextFactory(host.Setting.Settings.Id, async db =>
    {
        foreach (var item in scanner.Pages)
        {
            if (item.Content?.HtmlRaw != null)
            {
                // Raw HTML is stored lowercased for any page with content; the selective row below
                // is written only when the content type is exactly "text/html".
                db.Contents.Add(new Content { PageId = item.Id, HtmlRaw = item.Content.HtmlRaw.ToLower() });
                if (item.ContentType == "text/html")
                {
                    db.ContentSelective.Add(new ContentSelective
                    {
                        PageId = item.Id, Title = item.Content.Title, Description = item.Content.Description, H1 = item.Content.H1,
                        Text = item.Content.Text?.ToLower(), CanonicalUrl = item.Content.Canonical?.Url, CanonicalTargetPageId = item.Content.Canonical?.Page?.Id
                    });
                }
            }
            // One robots row per agent whose rule blocks the page; pages without rules add none.
            db.Robots.AddRange(item.RobotsRulesProhibitsIndexing?.Select(x => new Robot { PageId = item.Id, Agent = x.Key, Rule = x.Value }) ?? []);
            // IsFileRobotsProhibitsIndexing is derived: true whenever the page has a robots rules
            // dictionary at all.
            db.Pages.Add(new Page
            {
                Id = item.Id, Url = item.UrlNormalized, ContentType = item.ContentType, ContentLength = item.ContentLength, LastModified = item.LastModified,
                IsInternal = item.IsInternal, IsMetaTagProhibitsIndexing = item.IsMetaTagProhibitsIndexing, IsXRobotsTagProhibitsIndexing = item.IsXRobotsTagProhibitsIndexing,
                IsFileRobotsProhibitsIndexing = item.RobotsRulesProhibitsIndexing != null, StatusCode = item.StatusCode, ResponseTime = item.ResponseTime,
                DownloadTime = item.DownloadTime, Attempts = item.Attempts, Error = item.Error
            });
            // Link rows hold only URL ids taken from the page's link list; a page without content
            // adds none.
            db.UrlsInPage.AddRange(item.Content?.OriginalUrlListInPage?.Keys.Select(x => new UrlInPage { PageId = item.Id, UrlId = x }) ?? []);
            db.PageComparisons.AddRange(item.PageComparisons.Select(s => new PageComparison { PageId = item.Id, TargetPageId = s.Key, MatchPercentage = s.Value }));
            db.UrlsOriginal.AddRange(item.UrlOriginals.Keys.Select(s => new UrlOriginal { PageId = item.Id, UrlId = s }));
        }
        db.Redirects.AddRange(scanner.RedirectDictionary.Values.Select(x => new Redirect { Path = x.Path, Location = x.Location, StatusCode = x.StatusCode, ResponseTime = x.ResponseTime }));
        db.Urls.AddRange(scanner.UrlStorage.Values.Select(x => new Url { Id = x.Id, Path = x.Original, IsNoFollow = x.IsNoFollow }));
        // All rows for pages, redirects and URLs go in one SaveChangesAsync call.
        await db.SaveChangesAsync();
    });

    /// <summary>Loads the saved project as MainWindowViewModel.Load does when a project is opened.</summary>
    internal static async Task LoadAsMainWindow(CrawlerHost host)
    {
        // Clearing first means the checks below see only what was reloaded, not what the crawl
        // left in memory.
        host.Project.Clear();
        await Task.WhenAll(host.Alerts.Load(), host.Project.LoadPages(), host.Project.LoadUrlStorage(), host.Project.LoadRedirects(), host.Robots.Load());
        // The redirect tree is rebuilt from the loaded project, just as CrawlAndCheck builds it
        // from the crawl.
        host.Project.TreeRedirects = TreeRedirectBuilder.BuildTreeRedirects(host.Project.Project, host.Setting.Settings);
    }

    /// <summary>
    /// Sorting the keys by ordinal makes two maps compare as one string, so a failure shows every
    /// differing entry at once.
    /// </summary>
    private static string Show(Dictionary<string, string> x) => string.Join(" ", x.OrderBy(k => k.Key, StringComparer.Ordinal).Select(k => $"{k.Key}={k.Value}"));

    [Fact]
    public async Task ChecksFindEachCaseAndTheirReloadFeedsTheFilters()
    {
        using var site = CheckSite();
        using var host = new CrawlerHost();
        var scanner = await CrawlAndCheck(host, site);
        string l = host.Setting.Settings.Website.Url, other = site.Root.TrimEnd('/');
        // Lists the alert codes of one id that pass keep, sorted and comma-joined; an id with no
        // alerts gives an empty string.
        string Codes(int id, Func<int, bool> keep) => string.Join(",", host.Alerts.AlertDictionary.GetValueOrDefault(id, []).Select(x => x.Code).Where(keep).Order());

        // page checks (ids are page ids), sitemap checks (ids are URL ids), global checks (id 0)
        int[] pageCodes = [1000, 1010, 1011, 1014, 1030, 1034, 1040, 1042, 1044, 1070, 1071, 1073, 1076, 1077, 1500, 1502];
        // Pages expected to have no codes are listed with "" so that any extra code, page or
        // missing page fails; only codes in pageCodes count, so other alerts on these pages do
        // not.
        Assert.Equal(Show(new()
        {
            ["/"] = "1000", ["/a"] = "1010,1030,1040", ["/b"] = "1014,1034,1044", ["/c"] = "1014,1034,1044", ["/d"] = "1011,1042,1076",
            ["/e"] = "1077", ["/f"] = "1073", ["/g"] = "1070", ["/h"] = "1071", ["/p"] = "", ["/q"] = "", ["/old"] = "1502", ["/broken"] = "1500",
            ["/new"] = "", ["/noindex"] = "", ["/missing"] = "", ["/gone"] = "", ["/a-rel"] = "", ["/sitemap.xml"] = ""
        }), Show(scanner.Pages.Where(x => x.IsInternal).ToDictionary(x => x.UrlNormalized, x => Codes(x.Id, pageCodes.Contains))));
        // Keys are the sitemap entries as written, ids are the URL ids of those entries, and only
        // codes 1100 to 1109 are compared.
        Assert.Equal(Show(new()
        {
            [$"{other}/"] = "1100", [$"{l}/missing"] = "1101", [$"{l}/noindex"] = "1102", ["a-rel"] = "1103", [$"{l}/old"] = "1105", [$"{l}/new"] = ""
        }), Show(scanner.Pages.Single(x => x.UrlNormalized == "/sitemap.xml").Content.OriginalUrlListInPage.Values.ToDictionary(x => x.Original, x => Codes(x.Id, c => c is >= 1100 and < 1110))));
        // Id 0 holds the global alerts; this site produces exactly one.
        Assert.Equal("100002", Codes(0, _ => true));

        // the saved alerts reload as they were checked
        Dictionary<int, string> Snapshot() => host.Alerts.AlertDictionary.ToDictionary(x => x.Key, x => string.Join(",", x.Value.OrderBy(a => a.Code).Select(a => $"{a.Code}x{a.Count}")));
        var checkedAlerts = Snapshot();
        await SaveAsScanner(host, scanner);
        await LoadAsMainWindow(host);
        Assert.Equal(checkedAlerts, Snapshot());

        var pages = host.Project.Project.Pages.ToDictionary(x => x.Id);
        var ids = pages.Values.ToDictionary(x => x.UrlNormalized, x => x.Id);
        // Maps page ids back to paths, deduplicated and sorted, so the filter results compare as
        // path lists.
        string[] Urls(IEnumerable<int> x) => x.Select(id => pages[id].UrlNormalized).Distinct().Order().ToArray();
        var tree = host.Alerts.GetAlertTreeView();
        var errors = tree.Single(x => x.Type == ContentAlertMessageType.Error);
        var byType = Urls(host.Project.GetPagesByFilter(new FilterPageModel { ContentAlertType = ContentAlertMessageType.Error }).Select(x => x.Id));
        Assert.Equal(["/a", "/b", "/c", "/d"], byType);
        // Filtering by each error code in the tree and joining the results must give the same
        // pages as filtering by the Error type.
        Assert.Equal(byType, Urls(errors.Dictionary.Keys.SelectMany(c => host.Project.GetPagesByFilter(new FilterPageModel { ContentAlertCode = c })).Select(x => x.Id)));
        Assert.Equal(["/b", "/c"], Urls(host.Project.GetPagesByFilter(new FilterPageModel { ContentAlertCode = 1014 }).Select(x => x.Id)));
        Assert.Equal(14, errors.Count); // a 3, b 3, c 3, d 2, /old reached by two links 2, /broken 1
        Assert.Equal(2, errors.Dictionary[1014].Count);
        Assert.Equal([100002], tree.Single(x => x.Type == ContentAlertMessageType.Global).Dictionary.Keys);

        // TakeWhile relies on error alerts coming first in GetAlertsByPageId; /d has two.
        Assert.Equal([1011, 1042], host.Alerts.GetAlertsByPageId(ids["/d"]).TakeWhile(x => x.Message.Type == ContentAlertMessageType.Error).Select(x => x.Code).Order());
        // SetAlertToPage fills AlertLevel and AlertErrorCount on the page object; the home page
        // gets the Warning level with no errors.
        host.Alerts.SetAlertToPage(pages[ids["/d"]]);
        host.Alerts.SetAlertToPage(pages[ids["/"]]);
        Assert.Equal((ContentAlertMessageType.Error, 2), (pages[ids["/d"]].AlertLevel, pages[ids["/d"]].AlertErrorCount));
        Assert.Equal((ContentAlertMessageType.Warning, 0), (pages[ids["/"]].AlertLevel, pages[ids["/"]].AlertErrorCount));

        // Two entries because /old is reached twice, once by the relative home link and once by
        // the absolute sitemap entry; each keeps the full three-step pathway.
        var chain = host.Project.GetRedirectsByFilter(new FilterPageModel { ContentAlertCode = 1502 });
        Assert.Equal(["/old", $"{l}/old"], chain.Select(x => x.UrlOriginal).Order());
        Assert.All(chain, x => Assert.Equal([$"{l}/old", $"{l}/mid", $"{l}/new"], x.Pathway.Select(p => p.Path)));
        Assert.Equal(404, Assert.Single(host.Project.GetRedirectsByFilter(new FilterPageModel { ContentAlertCode = 1500 })).EndPoint.StatusCode);
        Assert.Empty(host.Project.GetRedirectsByFilter(new FilterPageModel { ContentAlertType = ContentAlertMessageType.Error }));
        // The 404 is found through the sitemap entry, so the original is the absolute URL while
        // the normalized form is the path.
        var missing = Assert.Single(host.Project.GetInternalUrlsByFilter(new FilterPageInternalModel { ContentAlertCode = 1101 }));
        Assert.Equal(($"{l}/missing", "/missing", 404), (missing.UrlOriginal, missing.UrlNormalized, missing.StatusCode));
    }

    [Fact]
    public async Task GlobalChecksFlagAMissingRobotsFileAndSitemap()
    {
        // Only "/" is a page and "///" redirects to it; every other path, robots.txt and
        // sitemap.xml included, is a 404.
        using var site = new TestSite((req, res) =>
        {
            res.ContentType = "text/html; charset=utf-8";
            if (req.Url!.AbsolutePath == "/") return "<html><head><title>Home</title></head><body><h1>Home</h1></body></html>";
            res.StatusCode = req.Url.AbsolutePath == "///" ? 301 : 404;
            if (res.StatusCode == 301) res.RedirectLocation = "/";
            return null;
        });
        using var host = new CrawlerHost();
        await CrawlAndCheck(host, site);
        // Both global codes sit under id 0.
        Assert.Equal([100010, 100020], host.Alerts.AlertDictionary[0].Select(x => x.Code).Order());
    }

    [Fact]
    public async Task OpenGraphImageOfAnotherSizeThanDeclaredIsFlaggedAndAFailedAlertSaveIsReported()
    {
        using var site = new TestSite(new Dictionary<string, string> { ["/"] = "<html><head><title>Home</title></head><body><h1>Home</h1></body></html>" });
        using var host = new CrawlerHost();
        await host.OpenProject(site.Root.TrimEnd('/'));
        var scanner = await host.Crawl();
        scanner.TreeRedirects = TreeRedirectBuilder.BuildTreeRedirects(scanner, host.Setting.Settings);
        var home = scanner.Pages.Single(x => x.UrlNormalized == "/");
        // an https image of the site that was fetched as 1200x630, declared as 600x315
        home.Content.OpenGraph = new() { Images = [new() { Url = new() { Url = "https://site/i.png", Status = 200, ContentType = "image/png", Width = 1200, Height = 630 }, Width = 600, Height = 315 }] };
        using var client = host.HttpClientFactory.CreateClient("HttpClient-2");
        // Each call runs the checks on the same scanner, without clearing or reloading the project
        // in between.
        Task Check() => host.Alerts.CheckProject(scanner, () => { }, (_, _, _) => { }, () => { }, (_, _, _) => { }, () => { }, (_, _, _) => { }, client);

        await Check();
        Assert.Contains(10104, host.Alerts.AlertDictionary[home.Id].Select(x => x.Code));

        // checked again without clearing the project, the same alert rows cannot be saved
        await Assert.ThrowsAnyAsync<Microsoft.EntityFrameworkCore.DbUpdateException>(Check);
    }
}
