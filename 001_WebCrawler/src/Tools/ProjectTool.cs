/*
 * Turns fetched pages into crawl data: it measures or reads response bodies, fills a page's title,
 * description, text, text hashes, images and headings, extracts and normalizes the links a page
 * points to, rates how readable a URL is, and gathers Open Graph tags while probing the URLs they
 * reference. Most extraction goes through the shared _htmlParser, whose calls without a content
 * argument query whatever document it currently holds, so the parser must be loaded with the page
 * before SetContentData or either link method runs. GetLinkListFromPage takes images from
 * Content.ImageList, which SetContentData fills, so images are picked up only when SetContentData
 * has run first. Link normalization compares hosts and schemes against _setting.Website, and Open
 * Graph URL checks share a caller-owned concurrent cache, so a URL already in that cache is not
 * requested again.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using SixLabors.ImageSharp;
using Tools;
using Tools.Models;
using WebCrawler.Extensions;
using WebCrawler.Models;
using WebCrawler.Models.WebScanner;

namespace WebCrawler.Tools;

public partial class ProjectTool
{
    //------------------------------------------------------------------
    private readonly HtmlParser _htmlParser;
    /// <summary>
    /// Produces the hash codes stored for the lowercased title, description and H1, so pages whose
    /// values differ only in letter case get equal hashes.
    /// </summary>
    private readonly HashTool _hashTool;
    /// <summary>
    /// Source of the site's Url, Domain and Protocol, which decide which links are internal, and of
    /// the scanner options that add script, stylesheet and image URLs to link extraction.
    /// </summary>
    private readonly SettingModel _setting;
    //------------------------------------------------------------------
    public ProjectTool(HtmlParser htmlParser, SettingModel setting, HashTool hashTool)
    {
        // The parser is held for the lifetime of this object rather than passed per call, so every
        // method here reads the document most recently loaded into it.
        _htmlParser = htmlParser;
        _setting = setting;
        _hashTool = hashTool;
    }

    /// <summary>
    /// Trusts Content-Length unless the Content-Encoding list has an exact "gzip" entry. In that
    /// case, or when the header is absent, it reads the whole body and counts the bytes the stream
    /// yields. With a Content-Length of 1200 and no encoding, the result is 1200 without touching
    /// the body. Other encodings such as br still take the header value.
    /// </summary>
    public async Task<long> GetActualFileSize(HttpResponseMessage response)
    {
        if (response.Content.Headers.ContentLength.HasValue && !response.Content.Headers.ContentEncoding.Contains("gzip"))
        {
            return response.Content.Headers.ContentLength.Value;
        }

        await using var stream = await response.Content.ReadAsStreamAsync();

        long size = 0;
        var buffer = new byte[8192];
        int bytesRead;

        // Reads in 8 KB chunks into a long counter, so bodies above 2 GB are counted without
        // overflow. The loop ends when ReadAsync returns 0 at the end of the stream.
        while ((bytesRead = await stream.ReadAsync(buffer)) > 0)
        {
            size += bytesRead;
        }

        return size;
    }

    /// <summary>
    /// Performs the same steps as GetActualFileSize: it uses the header value when present and not
    /// gzip-encoded, and otherwise does a full read that counts bytes.
    /// </summary>
    public async Task<long> GetActualFileSize2(HttpResponseMessage response)
    {
        if (response.Content.Headers.ContentLength.HasValue && !response.Content.Headers.ContentEncoding.Contains("gzip"))
        {
            return response.Content.Headers.ContentLength.Value;
        }

        await using var stream = await response.Content.ReadAsStreamAsync();

        long size = 0;
        var buffer = new byte[8192];
        int bytesRead;

        while ((bytesRead = await stream.ReadAsync(buffer)) > 0)
        {
            size += bytesRead;
        }

        return size;
    }

    /// <summary>
    /// Resolves each href or src with System.Uri against the page address, or against its base
    /// element, keeps only http and https targets, and marks as internal those whose host equals
    /// the configured domain. The result drops repeats by the pair of raw href text and nofollow
    /// flag, keeping the first occurrence, so two anchors to "/p" stay as two entries only if just
    /// one of them is nofollow. Returns an empty list when the page has no Content.
    /// </summary>
    public List<WebScannerPageUrlModel> GetLinkListFromPage(WebScannerPageModel pageModel)
    {
        var content = pageModel.Content;

        if (content == null)
        {
            return new List<WebScannerPageUrlModel>();
        }

        List<WebScannerPageUrlModel> links = new List<WebScannerPageUrlModel>();

        HtmlParserSearchOptions options = new(HtmlParserWhatGet.GetOnlyAttributes);
        // An absolute UrlNormalized is used as is; a site-relative one such as "/a/b" is appended
        // to Website.Url. This constructor runs outside the per-link try, so an exception here
        // leaves the method.
        Uri pageUri = new Uri(pageModel.UrlNormalized.StartsWith("http") ? pageModel.UrlNormalized : _setting.Website.Url + pageModel.UrlNormalized);

        // A non-empty base href is unescaped and resolved against the page address. With page
        // "/a/b/c", a base of "sub/" gives "/a/b/sub/" and a base of "/x/" gives "/x/"; every
        // later href is resolved against this result.
        HtmlElement? element = _htmlParser.FindHtmlElement("base", options);
        if (element != null)
        {
            string? baseUrl = element.GetAttribute("href");

            if (!String.IsNullOrWhiteSpace(baseUrl))
            {
                baseUrl = Uri.UnescapeDataString(baseUrl);
                pageUri = new Uri(pageUri, baseUrl);
            }
        }

        // Holds the anchors found by the parser, or an empty list when it finds none, so the extra
        // tags below can be appended to it.
        List<HtmlElement> anchors = _htmlParser.FindHtmlElements("a", options) ?? [];

        if (_setting.Scanner.AdditionallyCheckFiles.Contains(SettingScannerCheckFile.JavaScript))
        {
            // Only script tags carrying a src attribute are added, because inline scripts have
            // nothing to resolve.
            anchors.AddRange(_htmlParser.FindHtmlElements("script", options)?.Where(x => x.GetAttribute("src") != null) ?? []);
        }

        if (_setting.Scanner.AdditionallyCheckFiles.Contains(SettingScannerCheckFile.Css))
        {
            // Any link element with an href is added, not just stylesheets, so icon, canonical and
            // alternate links are included too.
            anchors.AddRange(_htmlParser.FindHtmlElements("link", options)?.Where(x => x.GetAttribute("href") != null) ?? []);
        }

        if (_setting.Scanner.AdditionallyCheckFiles.Contains(SettingScannerCheckFile.Image))
        {
            // Images come from Content.ImageList rather than from the parser. Entries with a blank
            // src, or with an inline data:image source compared ignoring case, are skipped. When
            // ImageList is null nothing is added.
            var addImagesElement = content.ImageList?.Where(x => {
                string? src = x.GetAttribute("src");
                return !String.IsNullOrWhiteSpace(src) && !src.StartsWith("data:image", StringComparison.InvariantCultureIgnoreCase);
            });
            if (addImagesElement != null)
            {
                anchors.AddRange(addImagesElement);
            }
        }

        foreach (var htmlElement in anchors)
        {
            try
            {
                string? href;

                string tagName = htmlElement.Name;
                // img and script elements carry their URL in src; a and link elements carry it in
                // href.
                if (tagName == "img" || tagName == "script")
                {
                    href = htmlElement.GetAttribute("src");
                }
                else
                {
                    href = htmlElement.GetAttribute("href");
                }

                if (String.IsNullOrWhiteSpace(href))
                {
                    continue;
                }

                // The fragment is cut off, so "/p#top" becomes "/p", while a bare "#top" becomes
                // empty and is skipped by the next check.
                int position = href.IndexOf('#');
                if (position != -1)
                {
                    href = href.Substring(0, position);
                }

                if (String.IsNullOrWhiteSpace(href))
                {
                    continue;
                }

                // An absolute href replaces the page address entirely, and a relative one such as
                // "../x" is resolved against it. A string that System.Uri cannot parse throws and
                // is caught below, which drops only this link.
                Uri hrefUri = new Uri(pageUri, href);

                // Resolved links with other schemes, such as mailto:, tel: or javascript:, are
                // left out.
                if (hrefUri.Scheme != Uri.UriSchemeHttp && hrefUri.Scheme != Uri.UriSchemeHttps)
                {
                    continue;
                }

                // Original holds the href after fragment removal but before resolution, and
                // de-duplication groups on it. Only anchors can be nofollow here, matched as a
                // substring of rel, so "noopener nofollow" counts.
                WebScannerPageUrlModel modelLink = new WebScannerPageUrlModel {
                    Original = href,
                    IsNoFollow = htmlElement.Name == "a" && htmlElement.GetAttribute("rel")?.IndexOf("nofollow") > -1,
                };

                // The host must equal the configured domain exactly, so a host with another
                // subdomain is external. On the configured scheme the internal link is stored as
                // path and query, e.g. "/p?q=1"; on the other scheme GetCustomAbsolutePath
                // supplies the stored form.
                if (hrefUri.Host == _setting.Website.Domain)
                {
                    modelLink.Normalized = hrefUri.Scheme == _setting.Website.Protocol ? hrefUri.PathAndQuery : hrefUri.GetCustomAbsolutePath();
                    modelLink.IsInternal = true;
                }
                else
                {
                    // External links are stored in the form GetCustomAbsolutePath returns and keep
                    // the IsInternal default.
                    modelLink.Normalized = hrefUri.GetCustomAbsolutePath();
                }

                links.Add(modelLink);
            }
            catch (Exception ex)
            {
                // проблема добавления одной ссылки;
            }
        }

        // A robots meta tag whose content contains nofollow, for example "noindex, nofollow",
        // marks every collected link. The name match is exact and case-sensitive, and a missing
        // tag or attribute yields null, which counts as false. This runs before grouping, so
        // afterwards all links share one flag and the grouping key differs only by Original.
        bool? isNoFollow = content.MetaTags?.FirstOrDefault(x => x.GetAttribute("name") == "robots")?.GetAttribute("content")?.Contains("nofollow");
        if (isNoFollow.GetValueOrDefault())
        {
            foreach (var link in links)
            {
                link.IsNoFollow = true;
            }
        }

        // убираю дублирование в ссылках. Т.к. могут быть одинаковые ссылки с разным текстом. Например: логотип сайта, в логотипе обычный текст юзера и т.д.

        return links.GroupBy(x => $"{x.Original}{x.IsNoFollow}").Select(x => x.First()).ToList();
    }

    /// <summary>
    /// Fills page.Content from three sources: the title from headContent, the description from
    /// metaElements, and the text, shingle hashes, images and headings from the document currently
    /// loaded in the parser. Each source is optional, and a null argument leaves the matching
    /// fields untouched. HtmlRaw only acts as a gate, because the text is taken from
    /// _htmlParser.GetHtml().
    /// </summary>
    public void SetContentData(WebScannerPageModel page, string headContent = null, List<HtmlElement> metaElements = null)
    {
        var pageContent = page.Content;
        if (pageContent == null)
        {
            return;
        }

        if (headContent != null)
        {
            // TitleCount records how many title elements were found in headContent, or 0 when the
            // search returns null. Only the first title supplies Title and TitleHash.
            var titleData = _htmlParser.FindHtmlElements(headContent, "title", new(HtmlParserWhatGet.GetOnlyContent));
            var titleRaw = titleData?[0].Content;
            if (titleRaw != null)
            {
                pageContent.Title = GetTextFromContentForDetailedContent(titleRaw);
                pageContent.TitleHash = _hashTool.GetHashCode(pageContent.Title.ToLower());
            }
            pageContent.TitleCount = titleData?.Count ?? 0;
        }

        if (metaElements != null)
        {
            // Only the first meta element whose name is exactly "description" is used, and a
            // missing content attribute leaves Description unset.
            var descriptionElement = metaElements.FirstOrDefault(x => x.GetAttribute("name") == "description");
            if (descriptionElement != null)
            {
                var descriptionRaw = descriptionElement.GetAttribute("content");

                if (descriptionRaw != null)
                {
                    pageContent.Description = GetTextFromContentForDetailedContent(descriptionRaw);
                    pageContent.DescriptionHash = _hashTool.GetHashCode(pageContent.Description.ToLower());
                }
            }
        }

        if (pageContent.HtmlRaw != null)
        {
            // Tags are replaced with a space rather than removed, so "a</p><p>b" yields "a  b"
            // instead of "ab". Entities are decoded only after stripping, so an escaped
            // "&lt;b&gt;" survives as visible text.
            var htmlText = RegexHTMLTags().Replace(_htmlParser.GetHtml(), " ");
            htmlText = WebUtility.HtmlDecode(htmlText);

            // Text keeps punctuation and case. RegexManySpaces collapses only runs of two or more
            // whitespace characters, so a space-newline-space run becomes one space, while a lone
            // newline between two words is kept.
            pageContent.Text = RegexManySpaces().Replace(htmlText, " ").Trim();

            // The second pass turns every non-word character and underscore into a space, then
            // collapses and lowercases, so TextLength measures this cleaned form, not Text. For
            // example, "Hello, World!" becomes "hello world", length 11.
            htmlText = RegexSpecialCharacters().Replace(htmlText, " ");
            htmlText = RegexManySpaces().Replace(htmlText, " ").Trim().ToLower();

            pageContent.TextLength = htmlText.Length;

            // Shingle hashes are built only when the cleaned text is longer than 500 characters.
            // For shorter pages TextHashSetInt is not assigned, so it keeps any earlier value.
            if (pageContent.TextLength > 500)
            {
                pageContent.TextHashSetInt = TextToHashSetInt(htmlText);
            }

            // image
            pageContent.ImageList = _htmlParser.FindHtmlElements("img", new(HtmlParserWhatGet.GetOnlyAttributes))?.ToArray();

            // h
            List<HtmlElement> hElementList = new List<HtmlElement>();

            // The first h1's content supplies H1 and H1Hash, and every h1 element still goes into
            // the heading list.
            var h1List = _htmlParser.FindHtmlElements("h1", new(HtmlParserWhatGet.GetAttributesAndContent));
            if (h1List != null)
            {
                var h1Raw = h1List[0].Content;
                if (h1Raw != null)
                {
                    pageContent.H1 = GetTextFromContentForDetailedContent(h1Raw);
                    pageContent.H1Hash = _hashTool.GetHashCode(pageContent.H1.ToLower());
                }

                hElementList.AddRange(h1List);
            }

            // h2 to h6 use the parser's default search options, and a level with no matches adds
            // nothing.
            hElementList.AddRange(_htmlParser.FindHtmlElements("h2") ?? []);
            hElementList.AddRange(_htmlParser.FindHtmlElements("h3") ?? []);
            hElementList.AddRange(_htmlParser.FindHtmlElements("h4") ?? []);
            hElementList.AddRange(_htmlParser.FindHtmlElements("h5") ?? []);
            hElementList.AddRange(_htmlParser.FindHtmlElements("h6") ?? []);

            // Sorting by Position interleaves the levels back into document order, e.g. h1, h2,
            // h3, h2.
            pageContent.HList = hElementList.OrderBy(x => x.Position).ToArray();
        }
    }

    /// <summary>
    /// Rates an absolute URL by rules applied in order: no query string, root path accepted, no
    /// .php/.aspx/.jsp ending, only unreserved ASCII characters, last segment not purely digits,
    /// and at least one letter. For example, "/blog/my-post" passes, "/news/15/" fails on the digit
    /// rule, "/a.php" fails on the extension rule and "/123-456" fails on the letter rule. A string
    /// that cannot be parsed as an absolute URI returns false.
    /// </summary>
    public bool IsHumanReadableUrl(string url)
    {
        Uri uri;
        try
        {
            uri = new Uri(url);
        }
        catch (UriFormatException)
        {
            return false;
        }

        // AbsolutePath is the escaped path, so non-ASCII letters appear as percent sequences and
        // fail the character check below, as do spaces encoded as %20.
        string path = uri.AbsolutePath;
        string query = uri.Query;

        // если в ссылке есть парамерты, то она не человекопонятная
        if (!String.IsNullOrEmpty(query))
        {
            return false;
        }

        // Пустой путь или просто "/", считаем человекопонятным
        if (String.IsNullOrEmpty(path) || path == "/")
        {
            return true;
        }

        // Если ссылка содержит расширение файла (например, ".php", ".aspx", ".jsp"), то она не человекопонятная
        if (new[] { ".php", ".aspx", ".jsp" }.Any(ext => path.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        // все символы помимо английский букв по правилам не являются человекочитаемыми
        if (!Regex.IsMatch(path, @"^[/a-zA-Z0-9\-\._~]*$"))
        {
            return false;
        }

        // ссылки, последний сегмент которых состоит только из цифр (с необязательным конечным /), не являются человекопонятными
        string pattern = @"/\d+/?$";
        if (Regex.IsMatch(path, pattern))
        {
            return false;
        }

        // все ссылки должны состоять из букв. если в ссылке нет ни одной буквы, то ссылка не человекопонятна
        if (!Regex.IsMatch(path, @"[a-zA-Z]"))
        {
            return false;
        }

        // В противном случае считаем ссылку человекопонятной
        return true;
    }

    /// <summary>
    /// Matches "http:", "https:" or "//" anywhere in the input, ignoring case. The base handling in
    /// GetLinkListFromPageByString applies a pattern of the same text, without IgnoreCase, through
    /// Regex.Replace.
    /// </summary>
    [GeneratedRegex(@"https?:|\/\/", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RegexProtocolOrDoubleSlash();

    /// <summary>
    /// Cleans a fragment of markup into display text: tags become spaces, entities are decoded,
    /// whitespace runs collapse and the ends are trimmed. For example, "  &lt;b&gt;Tom &amp;amp;
    /// Jerry&lt;/b&gt; " gives "Tom &amp; Jerry".
    /// </summary>
    private string GetTextFromContentForDetailedContent(string content)
    {
        content = RegexHTMLTags().Replace(content, " ");
        content = WebUtility.HtmlDecode(content);
        content = RegexManySpaces().Replace(content, " ").Trim();
        return content;
    }

    /// <summary>
    /// Lazily matches from each '&lt;' to the nearest '&gt;', and [\s\S] lets a tag span line
    /// breaks. A '&lt;' with no later '&gt;' is left in the text, and since only tags are removed,
    /// the text inside script or style elements remains.
    /// </summary>
    [GeneratedRegex("<[\\s\\S]*?>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex RegexHTMLTags();

    /// <summary>
    /// \W is Unicode-aware in .NET, so letters of any alphabet and digits survive. Underscore
    /// counts as a word character, so it is listed separately to be removed too.
    /// </summary>
    [GeneratedRegex(@"\W|_", RegexOptions.CultureInvariant)]
    private static partial Regex RegexSpecialCharacters();

    /// <summary>
    /// Builds three-word shingles starting at every second word, so neighbouring shingles share one
    /// word, and stores a 17/31 polynomial hash of each shingle's UTF-8 bytes. With seven words
    /// w0..w6 the windows are w0-w2, w2-w4 and w4-w6; i = 3 would need nine words and is skipped.
    /// Fewer than three words return null, and identical shingles collapse in the set.
    /// </summary>
    private HashSet<int>? TextToHashSetInt(string text)
    {
        string[] wordCollection = text.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        if (wordCollection.Length < 3)
        {
            return null;
        }

        HashSet<int> threeWordCollection = new HashSet<int>();
        for (int i = 0; i <= wordCollection.Length / 2; i++)
        {
            if ((i * 2) + 3 <= wordCollection.Length)
            {
                string str = string.Join(" ", wordCollection.Skip(i * 2).Take(3));
                // Lowercasing again keeps the hash case-insensitive even if a caller passes
                // mixed-case text.
                byte[] bytes = Encoding.UTF8.GetBytes(str.ToLowerInvariant());

                int hashCode = 17;
                foreach (byte b in bytes)
                {
                    // Arithmetic is unchecked by default, so the product wraps around instead of
                    // throwing for long shingles.
                    hashCode = (hashCode * 31) + b;
                }

                threeWordCollection.Add(hashCode);
            }
        }

        return threeWordCollection;
    }

    /// <summary>
    /// Matches two or more consecutive whitespace characters of any kind, which callers replace
    /// with one space.
    /// </summary>
    [GeneratedRegex(@"\s{2,}", RegexOptions.CultureInvariant)]
    private static partial Regex RegexManySpaces();

    /// <summary>
    /// Normalizes anchor URLs with string operations instead of System.Uri. Same-host links become
    /// site-relative paths, relative ones are joined to the base folder or the page folder, and dot
    /// segments are removed. Links to other hosts, or to this host on another scheme, keep their
    /// full URL, and other-host ones are marked external. After the robots check against
    /// metaElements, results are de-duplicated by raw href and nofollow flag, keeping the first.
    /// Unlike GetLinkListFromPage, no script, stylesheet or image URLs are added from the scanner
    /// options.
    /// </summary>
    public List<WebScannerPageUrlModel> GetLinkListFromPageByString(WebScannerPageModel pageModel, List<HtmlElement>? metaElements = null)
    {
        List<WebScannerPageUrlModel> links = new List<WebScannerPageUrlModel>();

        // Fetched once per call. Only the href attribute matters, and it is null when there is no
        // base element.
        string? baseUrl = _htmlParser.FindHtmlElement("base", new(HtmlParserWhatGet.GetOnlyAttributes))?.GetAttribute("href");
        if (baseUrl != null)
        {
            // A base href containing "./" is resolved against the page folder by climbing one
            // folder per "../". For example, page "/a/b/c/page" and base "../x/" count one climb,
            // take folders [a, b, c], keep [a, b], build "/a/b/../x/" and strip dot segments to
            // "/a/b/x/". When the climbs are not fewer than the folders, nothing is dropped.
            if (baseUrl.IndexOf("./", StringComparison.InvariantCulture) >= 0)
            {
                int numberHierarchyLevelsRaise = Regex.Matches(baseUrl, @"\.\./", RegexOptions.CultureInvariant).Count;
                baseUrl = baseUrl.Substring(0, baseUrl.LastIndexOf('/') + 1);

                var partsArray = pageModel.UrlNormalized?.Substring(0, pageModel.UrlNormalized.LastIndexOf('/'))?.Split("/", StringSplitOptions.RemoveEmptyEntries);
                var arrayLength = partsArray?.Length;

                string[]? partsArrayNew = numberHierarchyLevelsRaise < arrayLength & arrayLength.HasValue ? partsArray?[..^numberHierarchyLevelsRaise] : partsArray;

                string newPath = ((partsArrayNew != null && partsArrayNew.Length != 0) ? "/" + String.Join('/', partsArrayNew) : String.Empty) + "/" + baseUrl;
                baseUrl = newPath.Replace("../", string.Empty)
                    .Replace("./", string.Empty)
                    .TrimEnd('/') + "/";
            }
            else
            {
                baseUrl = Regex.Replace(baseUrl, "https?:|\\/\\/", String.Empty, RegexOptions.CultureInvariant)
                    .Replace(_setting.Website.Domain, string.Empty, StringComparison.InvariantCultureIgnoreCase);
                baseUrl = baseUrl.Substring(0, baseUrl.LastIndexOf('/') + 1).TrimEnd('/') + "/";
            }
        }

        // This is the page folder including its trailing slash, e.g. "/a/b/page" gives "/a/b/",
        // while a null UrlNormalized gives "/". Relative links without a base are joined to it.
        string currentUrl = pageModel.UrlNormalized?.Substring(0, pageModel.UrlNormalized.LastIndexOf('/') + 1) ?? "/";
        var anchors = _htmlParser.FindHtmlElements("a", new(HtmlParserWhatGet.GetOnlyAttributes)) ?? [];
        // The ?? above makes the list non-null, so only the empty case returns early, with no
        // links and no robots check.
        if (anchors == null || anchors.Count == 0)
        {
            return links;
        }

        foreach (var htmlElement in anchors)
        {
            string? href;
            WebScannerPageUrlModel modelLink;

            if (htmlElement.Name == "a")
            {
                if (htmlElement.Attributes?.TryGetValue("href", out href) == true && href != null)
                {
                    // Everything from the first '#' is removed, then percent escapes are decoded
                    // and whitespace is trimmed, so a fragment-only href ends empty and is
                    // skipped. Normalized starts as the same text and is rewritten below.
                    href = Regex.Replace(href, "#.*", String.Empty, RegexOptions.CultureInvariant);
                    href = Uri.UnescapeDataString(href).Trim();
                    if (String.IsNullOrEmpty(href))
                    {
                        continue;
                    }

                    modelLink = new() {
                        Original = href,
                        Normalized = href,
                        IsNoFollow = htmlElement.GetAttribute("rel")?.Contains("nofollow") ?? false
                    };
                }
                else
                {
                    continue;
                }
            }
            else if (htmlElement.Name == "img")
            {
                // Inline images whose src begins with "data:" are skipped. Other sources follow
                // the same clean-up as anchors but carry no nofollow flag.
                if (htmlElement.Attributes?.TryGetValue("src", out href) == true && href != null && href.IndexOf("data:", StringComparison.InvariantCulture) != 0)
                {
                    href = Regex.Replace(href, "#.*", String.Empty, RegexOptions.CultureInvariant);
                    href = Uri.UnescapeDataString(href).Trim();
                    if (String.IsNullOrEmpty(href))
                    {
                        continue;
                    }

                    modelLink = new() {
                        Original = href,
                        Normalized = href,
                    };
                }
                else
                {
                    continue;
                }
            }
            else if (htmlElement.Name == "link")
            {
                if (htmlElement.Attributes?.TryGetValue("href", out href) == true && href != null)
                {
                    href = Regex.Replace(href, "#.*", String.Empty, RegexOptions.CultureInvariant);
                    href = Uri.UnescapeDataString(href).Trim();
                    if (String.IsNullOrEmpty(href))
                    {
                        continue;
                    }

                    modelLink = new() {
                        Original = href,
                        Normalized = href
                    };
                }
                else
                {
                    continue;
                }
            }
            else if (htmlElement.Name == "script")
            {
                if (htmlElement.Attributes?.TryGetValue("src", out href) == true && href != null)
                {
                    href = Regex.Replace(href, "#.*", String.Empty, RegexOptions.CultureInvariant);
                    href = Uri.UnescapeDataString(href).Trim();
                    if (String.IsNullOrEmpty(href))
                    {
                        continue;
                    }


                    modelLink = new() {
                        Original = href,
                        Normalized = href
                    };
                }
                else
                {
                    continue;
                }
            }
            else
            {
                // Elements with any other name are ignored.
                continue;
            }


            // Absolute http or https links are split at "://" into the scheme and the rest, and
            // the host is the rest up to the first '/' or '?'.
            if (modelLink.Original.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
            {
                string[] resultSplit = modelLink.Original.Split("://");
                if (resultSplit.Length == 2)
                {
                    // The whole host is compared, so a host like "example.com.evil" does not count as
                    // the site domain when Domain is "example.com".
                    if (resultSplit[1].Split('/', '?')[0] != _setting.Website.Domain)
                    {
                        modelLink.Normalized = modelLink.Original;
                        modelLink.IsInternal = false;

                        links.Add(modelLink);
                        continue;
                    }

                    // A link with the same host but a scheme different from Website.Protocol is
                    // internal yet keeps its full URL. The schemes are compared as written, so
                    // "HTTPS" differs from "https".
                    if (resultSplit[0] != _setting.Website.Protocol)
                    {
                        modelLink.Normalized = modelLink.Original;
                        modelLink.IsInternal = true;
                        // protocol

                        links.Add(modelLink);
                        continue;
                    }

                    // Same host and scheme: the domain is sliced off the rest, so "<domain>/p?x=1"
                    // becomes "/p?x=1", and a bare domain becomes "/".
                    modelLink.Normalized = resultSplit[1][_setting.Website.Domain.Length..].Trim();
                    if (string.IsNullOrEmpty(modelLink.Normalized))
                    {
                        modelLink.Normalized = "/";
                    }
                }
            }
            else if (modelLink.Original.StartsWith("//", StringComparison.InvariantCultureIgnoreCase))
            {
                // Protocol-relative links: "//<domain>/p" becomes "/p". Another host gets Protocol
                // + ":" put in front of "//other/p" and is added without setting IsInternal.
                string replaceDoubleSlash = modelLink.Original.TrimStart('/');
                if (replaceDoubleSlash.Split('/', '?')[0] != _setting.Website.Domain)
                {
                    modelLink.Normalized = _setting.Website.Protocol + ":" + modelLink.Original;

                    links.Add(modelLink);
                    continue;
                }

                modelLink.Normalized = replaceDoubleSlash[_setting.Website.Domain.Length..].Trim();
                if (string.IsNullOrEmpty(modelLink.Normalized))
                {
                    modelLink.Normalized = "/";
                }
            }
            else
            {
                // A leading scheme such as mailto: or tel: means another protocol, so the link is
                // skipped.
                if (RegexIsInteractiveUrl().IsMatch(modelLink.Normalized))
                {
                    // протокол отличный от http или https;
                    continue;
                }

                // Relative links with dot segments. With a base, every "../" and "./" is deleted
                // and leading slashes are dropped before a single '/' is put in front, so
                // "../img/a.png" becomes "/img/a.png".
                if (modelLink.Normalized.Contains("./"))
                {
                    if (baseUrl != null)
                    {
                        if (modelLink.Normalized != null)
                        {
                            StringBuilder normalizedWithoutDotSlash = new StringBuilder(modelLink.Normalized);

                            int index;
                            while ((index = normalizedWithoutDotSlash.ToString().IndexOf("../", StringComparison.Ordinal)) != -1)
                            {
                                normalizedWithoutDotSlash.Remove(index, 3);
                            }

                            while ((index = normalizedWithoutDotSlash.ToString().IndexOf("./", StringComparison.Ordinal)) != -1)
                            {
                                normalizedWithoutDotSlash.Remove(index, 2);
                            }

                            while (normalizedWithoutDotSlash.Length > 0 && normalizedWithoutDotSlash[0] == '/')
                            {
                                normalizedWithoutDotSlash.Remove(0, 1);
                            }

                            modelLink.Normalized = "/" + normalizedWithoutDotSlash;
                        }
                        else
                        {
                            modelLink.Normalized = "/";
                        }
                    }
                    else
                    {
                        int numberHierarchyLevelsRaise = 0;

                        int index = 0;
                        while ((index = modelLink.Normalized.IndexOf("../", index, StringComparison.Ordinal)) != -1)
                        {
                            numberHierarchyLevelsRaise++;
                            index = index + 3;
                        }

                        // A link starting with '/' is already site-rooted; otherwise the page
                        // folder is put in front. Outer slashes are trimmed before splitting.
                        modelLink.Normalized = (modelLink.Normalized.StartsWith('/') ? modelLink.Normalized : currentUrl + modelLink.Normalized).Trim('/');

                        // With no base, a link not starting with '/' is resolved against the page
                        // folder. Example: "../b/./c" on "/a/x/p" becomes "/a/b/c", and extra ".."
                        // at the top are ignored.
                        Stack<string> stack = new Stack<string>();
                        foreach (var part in modelLink.Normalized.Split('/'))
                        {
                            if (String.IsNullOrEmpty(part) || part == ".")
                            {
                                continue;
                            }

                            if (part == "..")
                            {
                                if (stack.Count > 0)
                                {
                                    stack.Pop();
                                }

                                continue;
                            }

                            stack.Push(part);
                        }

                        var resolvedPath = "/" + string.Join("/", stack.Reverse());
                        modelLink.Normalized = resolvedPath != "//" ? resolvedPath : "/";
                    }
                }
                // относительная ссылка
                else
                {
                    // Relative links without dot segments: a path not starting with '/' is
                    // appended to the base folder when there is one, else to the page folder. For
                    // example, base "/shop/" and "item" give "/shop/item"; with no base, page
                    // "/a/b/p" and "item?id=1" give "/a/b/item?id=1"; "/x" stays as is.
                    modelLink.Normalized = baseUrl != null ? (modelLink.Normalized?.IndexOf('/') != 0 ? baseUrl + modelLink.Normalized : modelLink.Normalized) : ((modelLink.Normalized?.IndexOf('/') != 0 ? currentUrl + modelLink.Normalized : modelLink.Normalized));
                }
            }


            // A normalization that ends blank is treated as the site root.
            if (String.IsNullOrWhiteSpace(modelLink.Normalized))
            {
                modelLink.Normalized = "/";
            }

            // Every link reaching this point is marked internal. Links to another host or scheme
            // were added earlier and left the loop with continue.
            modelLink.IsInternal = true;
            links.Add(modelLink);
        }

        // Without metaElements there is no robots check. A robots content containing nofollow
        // marks every link before grouping, so the de-duplication key then differs only by
        // Original.
        bool? isNoFollow = metaElements?.FirstOrDefault(x => x.GetAttribute("name") == "robots")?.GetAttribute("content")?.Contains("nofollow");
        if (isNoFollow.GetValueOrDefault())
        {
            foreach (var link in links)
            {
                link.IsNoFollow = true;
            }
        }

        // убираю дублирование в ссылках. Т.к. могут быть одинаковые ссылки с разным текстом. Например: логотип сайта, в логотипе обычный текст юзера и т.д.
        return links.GroupBy(x => $"{x.Original}{x.IsNoFollow}").Select(x => x.First()).ToList();
    }

    /// <summary>
    /// Collects og: meta properties into a model, taking the first og:url, og:title and og:type,
    /// then image and video groups in document order. URL values go through OpenGraphUrlHandler,
    /// which may send HTTP requests with the given client. Returns null when no element has a
    /// property starting with "og:", and an element without content is skipped.
    /// </summary>
    public async Task<WebScannerOpenGraphModel?> GetOpenGraphFromContent(ConcurrentDictionary<int, WebScannerOpenGraphUrlModel> openGraphUrlStorage, List<HtmlElement> htmlElements, HttpClient client, HashTool hashTool)
    {
        HtmlElement[] ogElements = htmlElements.Where(x => x.GetAttribute("property")?.StartsWith("og:") ?? false).ToArray();

        if (ogElements.Length != 0)
        {
            WebScannerOpenGraphModel openGraph = new WebScannerOpenGraphModel();

            foreach (var ogElement in ogElements)
            {
                var property = ogElement.GetAttribute("property");
                var value = ogElement.GetAttribute("content");

                if (property == null || value == null)
                {
                    continue;
                }

                // Later duplicates of og:url, og:title and og:type are ignored, because each is
                // set only while it is still null.
                if (property == "og:url" && openGraph.Url == null)
                {
                    openGraph.Url = await OpenGraphUrlHandler(value, openGraphUrlStorage, client, hashTool);
                    continue;
                }

                if (property == "og:title" && openGraph.Title == null)
                {
                    openGraph.Title = value.Trim();
                    continue;
                }

                if (property == "og:type")
                {
                    if (!openGraph.Type.HasValue)
                    {
                        // Unrecognized values map to Unknown, and without any og:type element Type
                        // stays null.
                        openGraph.Type = value switch
                        {
                            "website" => WebScannerOpenGraphTypeEnum.Website,
                            "article" => WebScannerOpenGraphTypeEnum.Article,
                            "product" => WebScannerOpenGraphTypeEnum.Product,
                            "profile" => WebScannerOpenGraphTypeEnum.Profile,
                            "book" => WebScannerOpenGraphTypeEnum.Book,
                            "music.song" => WebScannerOpenGraphTypeEnum.MusicSong,
                            "music.album" => WebScannerOpenGraphTypeEnum.MusicAlbum,
                            "music.playlist" => WebScannerOpenGraphTypeEnum.MusicPlaylist,
                            "video.movie" => WebScannerOpenGraphTypeEnum.VideoMovie,
                            "video.episode" => WebScannerOpenGraphTypeEnum.VideoEpisode,
                            "video.tv_show" => WebScannerOpenGraphTypeEnum.VideoTvShow,
                            "event" => WebScannerOpenGraphTypeEnum.Event,
                            "place" => WebScannerOpenGraphTypeEnum.Place,
                            "game" => WebScannerOpenGraphTypeEnum.Game,
                            _ => WebScannerOpenGraphTypeEnum.Unknown
                        };
                    }

                    continue;
                }
            }

            // Image properties are read by Position. Each og:image starts a new image and resets
            // count, which becomes 1 after it, so the og:image:* properties that follow attach to
            // the last image. For example, og:image A, og:image:width 600, og:image B,
            // og:image:alt "x" gives A width 600 and B alt x. Properties before the first og:image
            // are ignored because the list is still empty.
            HtmlElement[] ogImageElements = ogElements.Where(x => x.GetAttribute("property")?.StartsWith("og:image") ?? false).OrderBy(x => x.Position).ToArray();

            if (ogImageElements.Length != 0)
            {
                // The list is created whenever any og:image-prefixed property exists, so it stays
                // empty when only structured properties appear.
                openGraph.Images = new List<WebsiteOpenGraphImage>();
                int count = 0;

                foreach (var ogImageElement in ogImageElements)
                {
                    var property = ogImageElement.GetAttribute("property");
                    var value = ogImageElement.GetAttribute("content");

                    if (property == null || value == null)
                    {
                        continue;
                    }

                    if (property == "og:image")
                    {
                        count = 0;
                        openGraph.Images.Add(new WebsiteOpenGraphImage {
                            Url = await OpenGraphUrlHandler(value, openGraphUrlStorage, client, hashTool)
                        });
                    }

                    if (count > 0 && openGraph.Images.Count > 0)
                    {
                        var ogImage = openGraph.Images.Last();
                        if (property == "og:image:secure_url" && ogImage.SecureUrl == null)
                        {
                            ogImage.SecureUrl = await OpenGraphUrlHandler(value, openGraphUrlStorage, client, hashTool);
                        }
                        else if (property == "og:image:type" && ogImage.Type == null)
                        {
                            ogImage.Type = value.ToLower().Trim();
                        }
                        else if (property == "og:image:height" && (!ogImage.Height.HasValue && Int32.TryParse(value, out int result)))
                        {
                            ogImage.Height = result;
                        }
                        else if (property == "og:image:width" && (!ogImage.Width.HasValue && Int32.TryParse(value, out int widthResult)))
                        {
                            ogImage.Width = widthResult;
                        }
                        else if (property == "og:image:alt" && ogImage.Alt == null)
                        {
                            ogImage.Alt = value.Trim();
                        }
                    }

                    count++;
                }
            }

            // Only one video is kept: a second og:video ends the loop, so it and everything after
            // it are dropped. Properties before the first og:video are ignored while Video is
            // null, and only secure_url and type are recorded.
            HtmlElement[] ogVideoElements = ogElements.Where(x => x.GetAttribute("property")?.StartsWith("og:video") ?? false).OrderBy(x => x.Position).ToArray();

            if (ogVideoElements.Length != 0)
            {
                int count = 0;

                foreach (var ogVideoElement in ogVideoElements)
                {
                    var property = ogVideoElement.GetAttribute("property");
                    var value = ogVideoElement.GetAttribute("content");

                    if (property == null || value == null)
                    {
                        continue;
                    }

                    if (property == "og:video")
                    {
                        if (openGraph.Video != null)
                        {
                            break;
                        }

                        count = 0;
                        openGraph.Video = new WebScannerOpenGraphVideoModel {
                            Url = await OpenGraphUrlHandler(value, openGraphUrlStorage, client, hashTool)
                        };
                    }

                    if (count > 0 && openGraph.Video != null)
                    {
                        var ogVideo = openGraph.Video;
                        if (property == "og:video:secure_url" && ogVideo.SecureUrl == null)
                        {
                            ogVideo.SecureUrl = await OpenGraphUrlHandler(value, openGraphUrlStorage, client, hashTool);
                        }
                        else if (property == "og:video:type" && ogVideo.Type == null)
                        {
                            ogVideo.Type = value.ToLower().Trim();
                        }
                    }

                    count++;
                }
            }

            return openGraph;
        }

        return null;
    }

    [GeneratedRegex("^[A-z]+:.*$", RegexOptions.CultureInvariant)]
    private static partial Regex RegexIsInteractiveUrl();

    /// <summary>
    /// Returns a cached result when the hash of the exact srcUrl string is already present,
    /// skipping the request. Otherwise it records NotAbsolute for anything not starting with "http"
    /// and sends no request. Absolute URLs get AnotherResource when outside Website.Url and
    /// NotHttps when not https, possibly both at once, and are still requested.
    /// </summary>
    private async Task<WebScannerOpenGraphUrlModel> OpenGraphUrlHandler(string srcUrl, ConcurrentDictionary<int, WebScannerOpenGraphUrlModel> openGraphUrlStorage, HttpClient client, HashTool hashTool)
    {
        int sourceUrlHash = hashTool.GetHashCode(srcUrl);

        if (openGraphUrlStorage.TryGetValue(sourceUrlHash, out var openGraphUrl))
        {
            return openGraphUrl;
        }

        WebScannerOpenGraphUrlModel url = new WebScannerOpenGraphUrlModel {
            Url = srcUrl
        };

        if (!srcUrl.StartsWith("http"))
        {
            url.Errors.Add(WebScannerOpenGraphUrlErrorEnum.NotAbsolute);
        }
        else
        {
            // This is a plain case-sensitive prefix test against Website.Url, so a different
            // letter case in the scheme or host counts as another resource.
            if (!srcUrl.StartsWith(_setting.Website.Url))
            {
                url.Errors.Add(WebScannerOpenGraphUrlErrorEnum.AnotherResource);
            }

            if (!srcUrl.StartsWith("https://"))
            {
                url.Errors.Add(WebScannerOpenGraphUrlErrorEnum.NotHttps);
            }
        }

        if (!url.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.NotAbsolute))
        {
            HttpResponseMessage? response = null;
            try
            {
                // Отправляем запрос с HttpCompletionOption.ResponseHeadersRead, чтобы не скачивать весь файл сразу
                response = await client.GetAsync(srcUrl, HttpCompletionOption.ResponseHeadersRead);

                //ответ сервера
                url.Status = (int)response.StatusCode;

                // если ответ 200, то получаем данные и формируем объект.
                if (url.Status == 200)
                {
                    // MediaType drops parameters such as charset, so the comparison below sees
                    // only the bare type.
                    url.ContentType = response.Content.Headers.ContentType?.MediaType;

                    // Only JPEG, PNG and WebP are decoded with ImageSharp to read Width and
                    // Height. Other types keep just the status and content type.
                    if (url.ContentType is "image/jpeg" or "image/png" or "image/webp")
                    {
                        try
                        {
                            await using var imageStream = await response.Content.ReadAsStreamAsync();

                            // Image.LoadAsync decodes the image from the stream. A decode failure
                            // is swallowed and leaves Width and Height unset.
                            using var img = await Image.LoadAsync(imageStream);
                            url.Width = img.Width;
                            url.Height = img.Height;
                        }
                        catch (Exception)
                        {
                            // пропуск, значит что файл поврежден или что-то в этом духе, а мне только размер нужен.
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any request failure, including a timeout, is recorded as status 404 rather than
                // a status sent by a server.
                url.Status = 404;
                // если запрос по какой-либо причине не прошел, то покидаем функцию имея объект WebsiteOpenGraphUrl только с ошибкой.
            }
            finally
            {
                // Disposal happens whether or not the request and decode succeeded, which releases
                // the response opened with ResponseHeadersRead.
                response?.Dispose();
            }
        }

        // The result is stored under the model's Hash. If two pages add the same key concurrently,
        // TryAdd keeps whichever entry arrived first, and this call still returns its own object.
        openGraphUrlStorage.TryAdd(url.Hash, url);
        return url;
    }

    /// <summary>
    /// Downloads the remaining body into memory and times only that read; the stopwatch is
    /// restarted, so any earlier elapsed time is discarded. Returns the text, the byte count and
    /// the milliseconds. On any failure the result is an empty string, -1 bytes and the time spent
    /// until the failure. For example, a 20,000-byte body returns 20000 as the count, whatever the
    /// character count of the text.
    /// </summary>
    public async Task<(string, long, long?)> TryGetContent(HttpResponseMessage httpResponseMessage, Stopwatch stopwatch)
    {
        stopwatch.Restart();

        try
        {
            await using var responseStream = await httpResponseMessage.Content.ReadAsStreamAsync();

            using var memoryStream = new MemoryStream();

            long totalBytes = 0;
            byte[] buffer = new byte[8192];
            int bytesRead;

            while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                totalBytes += bytesRead;
                await memoryStream.WriteAsync(buffer, 0, bytesRead);
            }

            stopwatch.Stop();

            memoryStream.Position = 0;
            // Decoding assumes UTF-8 unless a byte order mark says otherwise; a charset in
            // Content-Type is not consulted here.
            using var reader = new StreamReader(memoryStream, Encoding.UTF8);
            var htmlContent = await reader.ReadToEndAsync();

            // The elapsed value is never null in this method, even though the tuple allows it.
            return (htmlContent, totalBytes, stopwatch.ElapsedMilliseconds);
        }
        catch
        {
        }

        stopwatch.Stop();
        return (String.Empty, -1, stopwatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Counts body bytes without keeping them, timed the same way as TryGetContent. A failure
    /// yields -1 and the elapsed milliseconds.
    /// </summary>
    public async Task<(long, long?)> TryGetContentLength(HttpResponseMessage httpResponseMessage, Stopwatch stopwatch)
    {
        stopwatch.Restart();

        try
        {
            await using var responseStream = await httpResponseMessage.Content.ReadAsStreamAsync();


            long totalBytes = 0;
            byte[] buffer = new byte[8192];
            int bytesRead;

            while ((bytesRead = await responseStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                totalBytes += bytesRead;
            }

            stopwatch.Stop();

            return (totalBytes, stopwatch.ElapsedMilliseconds);
        }
        catch
        {
        }

        stopwatch.Stop();
        return (-1, stopwatch.ElapsedMilliseconds);
    }

    /// <summary>
    /// Asks for bytes 0-1024 and reads the full size from Content-Range. If the server ignores
    /// Range and sends no Content-Range, or the request fails, the result is -1.
    /// </summary>
    public async Task<long> EstimateSizeAsync(HttpClient httpClient, string url)
    {
        try
        {
            // The range 0-1024 is inclusive, so at most 1025 bytes are asked for.
            // ResponseHeadersRead lets the method return without reading the body.
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Устанавливаем диапазон байтов, который нужно скачать (например, 0-1024)
            request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(0, 1024);

            // Отправляем запрос
            using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

            // Проверяем заголовок Content-Range (если поддерживается)
            if (response.Content.Headers.ContentRange != null)
            {
                // Length is the total after the slash in Content-Range. A server that sends "*"
                // there leaves it null, which becomes -1.
                return response.Content.Headers.ContentRange.Length ?? -1; // -1, если размер неизвестен
            }
        }
        catch (Exception)
        {
        }

        return -1; // Если не удалось определить размер
    }
}
