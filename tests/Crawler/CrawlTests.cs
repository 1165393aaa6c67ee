/*
 * Crawls local test sites through the crawler host and checks what the crawl records: status
 * codes, redirect hops, the sitemap robots.txt names, robots rules per agent, noindex flags,
 * canonical errors, external domain lists, a page cap, and relative link resolution. Each test
 * opens a project on the site root and then calls Crawl, so settings changed between those two
 * calls apply to that crawl. RichSite serves the same site for the default and the changed
 * settings, so the two tests differ only in settings.
 */
using WebCrawler.Models;
using WebCrawler.Models.WebScanner;
using static WebCrawler.Models.WebScanner.ProjectPageCanonicalErrorEnum;

namespace Tests.Crawler;

public class CrawlTests
{
    /// <summary>
    /// One site for the crawls with default and with changed settings. "localhost" on the same port
    /// stands for another host; a path the switch does not name is an empty page. The User-Agent of
    /// each robots.txt request goes into <paramref name="robotsUserAgents"/>.
    /// </summary>
    private static TestSite RichSite(List<string?>? robotsUserAgents = null) => new((req, res) =>
    {
        string root = req.Url!.GetLeftPart(UriPartial.Authority), other = root.Replace("127.0.0.1", "localhost");
        // Every HTML page's title is its own path, so a test can read Content.Title to see which
        // path answered, as with "/end" at the end of the redirect chain.
        string Html(string head, string body)
        {
            res.ContentType = "text/html; charset=utf-8";
            return $"<html><head><title>{req.Url.AbsolutePath}</title>{head}</head><body>{body}</body></html>";
        }
        string Canonical(string href) => Html($"<link rel=\"canonical\" href=\"{href}\">", "");
        switch (req.Url.AbsolutePath)
        {
            case "/robots.txt":
                robotsUserAgents?.Add(req.UserAgent);
                res.ContentType = "text/plain";
                // The named agent is barred from /g and every other agent from /private, so which
                // page goes unfetched shows which agent's rules the crawl used; the sitemap is
                // /map.xml, not /sitemap.xml.
                return $"User-agent: Googlebot\nDisallow: /g\nUser-agent: *\nDisallow: /private\nSitemap: {root}/map.xml";
            case "/map.xml":
                res.ContentType = "application/xml";
                return $"<?xml version=\"1.0\"?><urlset><url><loc>{root}/from-map</loc></url></urlset>";
            case "/":
                // Home links every case path, the external root with rel="nofollow", and a
                // stylesheet, a script and an image for the file-type checks.
                var links = new[] { "/a", "/r1", "/missing", "/g", "/private", "/xr", "/mn", "/c/rel", "/c/host", "/c/query", "/c/hash", "/c/two", "/base" };
                return Html("<link rel=\"stylesheet\" href=\"/s.css\"><script src=\"/j.js\"></script>",
                    string.Concat(links.Select(x => $"<a href=\"{x}\">{x}</a> ")) + $"<a href=\"{other}/\" rel=\"nofollow\">other</a><img src=\"/i.png\" alt=\"i\">");
            case "/a": return Html($"<link rel=\"canonical\" href=\"{root}/a\">", "<h1>A</h1><a href=\"/\">home</a>");
            // Two hops, 301 then 302, end at /end, which the default case serves as an empty page.
            case "/r1": res.StatusCode = 301; res.RedirectLocation = "/r2"; return null;
            case "/r2": res.StatusCode = 302; res.RedirectLocation = "/end"; return null;
            case "/missing": res.StatusCode = 404; return "missing";
            // Both noindex pages link to a child page, so whether the child is crawled shows
            // whether that noindex was followed.
            case "/xr": res.AddHeader("X-Robots-Tag", "noindex"); return Html("", "<a href=\"/xr-child\">c</a>");
            case "/mn": return Html("<meta name=\"robots\" content=\"noindex\">", "<a href=\"/mn-child\">c</a>");
            // Each canonical case below maps to the error the first test expects, in the same
            // order as that test's list.
            case "/c/rel": return Canonical("/a");
            case "/c/host": return Canonical(other + "/a");
            case "/c/query": return Canonical(root + "/a?x=1");
            case "/c/hash": return Canonical(root + "/a#x");
            case "/c/two": return Html($"<link rel=\"canonical\" href=\"{root}/a\"><link rel=\"canonical\" href=\"{root}/a\">", "");
            // A base address with no host makes this page's links unreadable.
            case "/base": return Html("<base href=\"http://\">", "<a href=\"/a\">a</a>");
            case "/s.css": res.ContentType = "text/css"; return "body{}";
            case "/j.js": res.ContentType = "text/javascript"; return "var x;";
            case "/i.png": res.ContentType = "image/png"; return "png";
            default: return Html("", "");
        }
    });

    [Fact]
    public async Task CrawlsARichSiteWithDefaultSettings()
    {
        var robotsUserAgents = new List<string?>();
        using var site = RichSite(robotsUserAgents);
        using var host = new CrawlerHost();
        var url = site.Root.TrimEnd('/');
        await host.OpenProject(url);

        // The timeout makes a stuck worker fail the test rather than hang it.
        WebScannerModel scanner = await host.Crawl().WaitAsync(TimeSpan.FromSeconds(60));

        var pages = scanner.Pages.ToDictionary(x => x.UrlNormalized);
        // internal pages through links, and a 404 counted as the only error
        Assert.Equal("/a", pages["/a"].Content.Title);
        Assert.Equal(200, pages["/c/two"].StatusCode);
        Assert.Equal(404, pages["/missing"].StatusCode);
        Assert.Equal(1, host.Counters[6]);
        // a page whose links cannot be read (its base address has no host) stops no worker: the crawl
        // ends, and every page but the one robots.txt disallows is fetched
        Assert.Equal(["/private"], scanner.Pages.Where(x => x.StatusCode == 0).Select(x => x.UrlNormalized));
        // external link: status and nofollow
        var externalPage = Assert.Single(scanner.Pages, x => !x.IsInternal);
        // The external page is keyed by its full URL with the trailing slash, not by a path.
        Assert.Equal((url + "/").Replace("127.0.0.1", "localhost"), externalPage.UrlNormalized);
        Assert.Equal(200, externalPage.StatusCode);
        Assert.True(Assert.Single(scanner.UrlStorage.Values, x => x.Page == externalPage).IsNoFollow);
        // 301 → 302 → 200, hop by hop, and the end page crawled
        Assert.Equal(301, pages["/r1"].StatusCode);
        Assert.Equal(1, host.Counters[4]);
        // Hops are keyed by absolute URL; the last hop has no Location and status 200.
        var hops = scanner.RedirectDictionary;
        Assert.Equal((url + "/r2", 301), (hops[url + "/r1"].Location, hops[url + "/r1"].StatusCode));
        Assert.Equal((url + "/end", 302), (hops[url + "/r2"].Location, hops[url + "/r2"].StatusCode));
        Assert.Equal((null, 200), (hops[url + "/end"].Location, hops[url + "/end"].StatusCode));
        Assert.Equal("/end", pages["/end"].Content.Title);
        // the sitemap robots.txt names replaces /sitemap.xml, and its <loc> pages are crawled
        Assert.Equal("text/sitemap", pages["/map.xml"].ContentType);
        Assert.Equal(200, pages["/from-map"].StatusCode);
        Assert.False(pages.ContainsKey("/sitemap.xml"));
        // robots.txt: fetched with the chosen User-Agent, and the agent chosen is "*", so /private is left unfetched and /g is crawled
        Assert.Equal((0, "/private"), (pages["/private"].StatusCode, pages["/private"].RobotsRulesProhibitsIndexing["*"]));
        Assert.Equal(200, pages["/g"].StatusCode);
        // robots.txt is fetched exactly once, and with the browser entry from the user-agent list,
        // not with the robots agent.
        Assert.Equal([host.Setting.Settings.Scanner.UserAgentList["Google Chrome"]], robotsUserAgents);
        // noindex by header and by meta tag is recorded, but not followed by default
        Assert.True(pages["/xr"].IsXRobotsTagProhibitsIndexing);
        Assert.True(pages["/mn"].IsMetaTagProhibitsIndexing);
        Assert.True(pages.ContainsKey("/xr-child") && pages.ContainsKey("/mn-child"));
        // canonical links
        Assert.Null(pages["/a"].Content.Canonical.Error);
        Assert.Same(pages["/a"], pages["/a"].Content.Canonical.Page);
        foreach (var (path, error) in new[] { ("/c/rel", NotAbsolute), ("/c/host", AnotherResource), ("/c/query", ContainsRequestParameters), ("/c/hash", ContainsHash), ("/c/two", TooMuch) })
        {
            Assert.Equal(error, pages[path].Content.Canonical.Error);
        }
        // no file types are checked by default
        Assert.DoesNotContain(pages.Keys, x => x is "/s.css" or "/j.js" or "/i.png");
    }

    [Fact]
    public async Task FollowsRobotsRulesForTheChosenAgentAndChecksTheFileTypesTurnedOn()
    {
        using var site = RichSite();
        using var host = new CrawlerHost();
        await host.OpenProject(site.Root.TrimEnd('/'));
        var scanner = host.Setting.Settings.Scanner;
        // With the named agent chosen, /g becomes disallowed and /private becomes fetchable, the
        // reverse of the default crawl.
        scanner.RobotsUserAgent = "Googlebot";
        scanner.FollowXRobotsTagRules = scanner.FollowMetaRobotsRules = true;
        scanner.AdditionallyCheckFiles = [SettingScannerCheckFile.Css, SettingScannerCheckFile.JavaScript, SettingScannerCheckFile.Image];

        var pages = (await host.Crawl()).Pages.ToDictionary(x => x.UrlNormalized);

        // The rules dictionary is keyed by the agent whose rule matched; the value is the
        // disallowed path.
        Assert.Equal((0, "/g"), (pages["/g"].StatusCode, pages["/g"].RobotsRulesProhibitsIndexing["Googlebot"]));
        Assert.Equal(200, pages["/private"].StatusCode);
        // X-Robots-Tag: fetched, but neither read nor followed
        Assert.Equal(200, pages["/xr"].StatusCode);
        Assert.True(pages["/xr"].IsXRobotsTagProhibitsIndexing);
        Assert.Null(pages["/xr"].Content);
        // meta robots: content and status dropped, links not followed
        Assert.Equal(0, pages["/mn"].StatusCode);
        Assert.Null(pages["/mn"].Content);
        Assert.DoesNotContain(pages.Keys, x => x is "/xr-child" or "/mn-child");
        // the file types turned on (none by default)
        Assert.Equal("body{}", pages["/s.css"].Content.HtmlRaw);
        Assert.Equal("var x;", pages["/j.js"].Content.HtmlRaw);
        // The length 3 is that of the "png" body.
        Assert.Equal((200, 3L), (pages["/i.png"].StatusCode, pages["/i.png"].ContentLength));
    }

    [Fact]
    public async Task FetchesOnlyTheExternalDomainsTheListsAllow()
    {
        // The home page is added after the site starts, because its links need the site's port.
        var content = new Dictionary<string, string>();
        using var site = new TestSite(content);
        var port = new Uri(site.Root).Port;
        content["/"] = $"<html><body><a href=\"http://localhost:{port}/\">l</a><a href=\"http://127.0.0.2:{port}/\">o</a></body></html>";
        using var host = new CrawlerHost();
        await host.OpenProject(site.Root.TrimEnd('/'));
        var settings = host.Setting.Settings.Scanner;
        // Finds the one page whose URL contains "://" plus the domain; a status of 0 is a page
        // that was never fetched.
        int Status(WebScannerModel scanner, string domain) => scanner.Pages.Single(x => x.UrlNormalized.Contains("://" + domain)).StatusCode;

        settings.UseWhiteListExternalDomains = true;
        settings.WhiteListExternalDomains = [new() { Domain = "localhost" }];
        var scanner = await host.Crawl();
        Assert.Equal((200, 0), (Status(scanner, "localhost"), Status(scanner, "127.0.0.2")));

        settings.UseWhiteListExternalDomains = false;
        settings.UseBlackListExternalDomains = true;
        settings.BlackListExternalDomains = [new() { Domain = "localhost", IsEnable = false }, new() { Domain = "127.0.0.2" }];
        scanner = await host.Crawl();
        Assert.Equal((200, 0), (Status(scanner, "localhost"), Status(scanner, "127.0.0.2")));
    }

    [Fact]
    public async Task WithoutALicenceStopsAfter300Pages()
    {
        // Every page links to the next two, without end.
        using var site = new TestSite((req, res) =>
        {
            res.ContentType = "text/html; charset=utf-8";
            // Home has no number and counts as 0, so page n links n+1 and n+2 and the site never
            // ends.
            int n = int.TryParse(req.Url!.AbsolutePath.Replace("/p/", ""), out var v) ? v : 0;
            return $"<html><body><a href=\"/p/{n + 1}\">1</a><a href=\"/p/{n + 2}\">2</a></body></html>";
        });
        using var host = new CrawlerHost();
        await host.OpenProject(site.Root.TrimEnd('/'));

        var scanner = await host.Crawl();

        // More than 300 pages are found, but only 300 are fetched; the others keep status 0.
        Assert.True(scanner.Pages.Length > 300);
        Assert.Equal(300, scanner.Pages.Count(x => x.StatusCode != 0));
    }

    [Fact]
    public void SecondLinkReaderResolvesARelativeLinkAgainstThePageFolder()
    {
        var parser = new global::Tools.HtmlParser();
        parser.LoadHtml("<a href=\"../b/./c\">c</a>");
        var setting = new SettingModel { Website = { Url = "http://localhost", Domain = "localhost", Protocol = "http" } };
        // The page folder is /a/x/; ".." goes up to /a/ and "." is dropped, which gives /a/b/c.
        var links = new WebCrawler.Tools.ProjectTool(parser, setting, new WebCrawler.Tools.HashTool()).GetLinkListFromPageByString(new WebScannerPageModel { UrlNormalized = "/a/x/p" });
        Assert.Equal("/a/b/c", Assert.Single(links).Normalized);
    }
}
