using WebCrawler.Models.WebScanner;

namespace Tests.Crawler;

public class CrawlTests
{
    [Fact]
    public async Task CrawlsPagesLinksAndARedirect()
    {
        using var external = new TestSite(new Dictionary<string, string> { ["/"] = "<html><head><title>x</title></head><body></body></html>" });
        var externalUrl = external.Root.Replace("127.0.0.1", "localhost");
        using var site = new TestSite((req, res) =>
        {
            res.ContentType = "text/html; charset=utf-8";
            switch (req.Url!.AbsolutePath)
            {
                case "/":
                    return $"<html><head><title>Home</title></head><body><a href=\"/a\">a</a> <a href=\"/old\">old</a> <a href=\"{externalUrl}\" rel=\"nofollow\">ext</a></body></html>";
                case "/a":
                    return "<html><head><title>A</title></head><body><h1>A</h1><a href=\"/\">home</a></body></html>";
                case "/old":
                    res.StatusCode = 301;
                    res.RedirectLocation = "/new";
                    return null;
                case "/new":
                    return "<html><head><title>New</title></head><body>new</body></html>";
                default:
                    res.StatusCode = 404;
                    return "missing";
            }
        });
        using var host = new CrawlerHost();
        var url = site.Root.TrimEnd('/');
        await host.OpenProject(url);

        WebScannerModel scanner = await host.Crawl();

        var pages = scanner.Pages.ToDictionary(x => x.UrlNormalized);
        Assert.Equal(200, pages["/"].StatusCode);
        Assert.Equal(200, pages["/a"].StatusCode);
        Assert.Equal(301, pages["/old"].StatusCode);
        Assert.Equal(200, pages["/new"].StatusCode);
        Assert.Equal(404, pages["/sitemap.xml"].StatusCode);
        var externalPage = Assert.Single(scanner.Pages, x => !x.IsInternal);
        Assert.Equal(200, externalPage.StatusCode);
        Assert.Equal(url + "/new", scanner.RedirectDictionary[url + "/old"].Location);
        Assert.True(scanner.UrlStorage.Values.Single(x => x.Original == externalUrl).IsNoFollow);
        Assert.Equal("A", pages["/a"].Content.Title);
    }
}
