using WebCrawler.Tools;

namespace Tests.Crawler;

public class RobotsTests
{
    private const string RobotsTxt = """
        # comment
        User-agent: *
        Disallow: /private
        Allow: /private/open
        Disallow: /private/open/closed
        Disallow: /*.pdf$
        Disallow: /tmp/
        Allow: /tmp/
        Clean-param: utm_source&utm_medium
        Clean-param: sid /shop/

        User-Agent: Yandex
        Disallow: /
        Allow: /$

        User-agent: Open
        Disallow:
        Sitemap: http://127.0.0.1/sitemap-1.xml
        """;

    [Fact]
    public async Task ParsesRulesAndTellsWhoDisallows()
    {
        using var host = new CrawlerHost();
        var scanner = host.Setting.Settings.Scanner;
        scanner.UseRobotsLocalFile = true;
        scanner.RobotsLocalFile = RobotsTxt.Replace("\n", "\r\n");
        scanner.RobotsUserAgent = "Googlebot";

        await host.Robots.Load();

        var robots = host.Robots.Robots;
        Assert.Equal(["*", "Yandex", "Open"], robots.UserAgents.Select(x => x.Name));
        Assert.Equal("*", scanner.RobotsUserAgent); // an agent without a section falls back to "*"
        Assert.Equal(["http://127.0.0.1/sitemap-1.xml"], host.Robots.GetSiteMaps());
        Assert.Empty(robots.UserAgents[2].Disallow);

        var tool = new RobotsTool(robots);
        Assert.Equal(new Dictionary<string, string> { ["Yandex"] = "/" }, tool.WhoDisallow("/private/open/page"));
        Assert.Equal(new Dictionary<string, string> { ["*"] = "/private", ["Yandex"] = "/" }, tool.WhoDisallow("/private/x"));
        Assert.Equal("/private/open/closed", tool.WhoDisallow("/private/open/closed/1")!["*"]);
        Assert.Equal("/*.pdf$", tool.WhoDisallow("/docs/a.pdf")!["*"]);
        Assert.False(tool.WhoDisallow("/docs/a.pdf.html")!.ContainsKey("*"));
        Assert.False(tool.WhoDisallow("/tmp/a")!.ContainsKey("*")); // allow wins at equal weight
        Assert.Null(tool.WhoDisallow("/"));

        Assert.Equal("http://127.0.0.1/a?id=5", tool.UrlCleanParam("http://127.0.0.1/a?utm_source=x&id=5&utm_medium=y"));
        Assert.Equal("http://127.0.0.1/shop/b?id=1", tool.UrlCleanParam("http://127.0.0.1/shop/b?sid=7&id=1"));
        Assert.Equal("http://127.0.0.1/other?sid=7", tool.UrlCleanParam("http://127.0.0.1/other?sid=7"));
    }
}
