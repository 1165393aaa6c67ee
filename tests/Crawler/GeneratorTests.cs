using WebCrawler.ViewModels;

namespace Tests.Crawler;

public class GeneratorTests
{
    [Fact]
    public async Task SiteMapAndLlmsTreesHangPagesWithAQueryUnderTheirPathEvenWhenFoundFirst()
    {
        // "/a" is linked only from "/a?x=1", so both query pages are found before it; "/c?" has an empty query
        using var site = new TestSite(new Dictionary<string, string>
        {
            ["/robots.txt"] = "", ["/"] = "<a href=\"/a?x=1\">1</a><a href=\"/a?x=2\">2</a><a href=\"/c?\">c</a>", ["/c?"] = "",
            ["/a?x=1"] = "<a href=\"/a\">a</a>", ["/a?x=2"] = "", ["/a"] = "<a href=\"/a/b\">b</a>", ["/a/b"] = ""
        });
        using var host = new CrawlerHost();
        await host.OpenProject(site.Root.TrimEnd('/'));
        await AlertTests.SaveAsScanner(host, await host.Crawl());
        await AlertTests.LoadAsMainWindow(host);
        host.Setting.Settings.SiteMap.Excludes = [new() { Template = "/b/" }];

        var siteMap = new SiteMapGeneratorWindowViewModel(host.Setting, host.Project, host.Robots);
        var llms = new GeneratorLLMSWindowViewModel(host.Setting, host.Project, host.Robots, host.Data);
        static Task Until(Func<bool> done) => Task.Run(async () => { while (!done()) await Task.Delay(10); }).WaitAsync(TimeSpan.FromSeconds(10));
        await Until(() => !siteMap.IsLoad && !llms.IsLoad);

        foreach (var tree in new (string Url, IEnumerable<string> Children, int Level)[][]
        {
            siteMap.VirtualPages.Select(x => (x.Url, x.Children?.Select(c => c.Url) ?? [], x.Level)).ToArray(),
            llms.VirtualPages.Select(x => (x.Url, x.Children?.Select(c => c.Url) ?? [], x.Level)).ToArray()
        })
        {
            var pages = tree.ToDictionary(x => x.Url);
            Assert.Equal(["/a", "/c?"], pages["/"].Children.Order(StringComparer.Ordinal));
            Assert.Equal(["/a/b", "/a?x=1", "/a?x=2"], pages["/a"].Children.Order(StringComparer.Ordinal));
            Assert.Equal([0, 1, 1, 2, 2, 2], tree.Select(x => x.Level).Order());
        }

        // the exclude template "/b/" matches "/a/b" only once the trailing slash is added
        await Until(() => siteMap.CountPages == 6);
        await Task.Run(() => siteMap.AddSlashToEndAddress = true);
        await Until(() => siteMap.CountPages == 5);
    }
}
