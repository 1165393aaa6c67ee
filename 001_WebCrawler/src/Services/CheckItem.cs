/*
 * Runs per-page and site-wide checks over crawl results and records numeric alert codes, counted
 * per page or URL id, in a two-level dictionary supplied by the caller. Every check records
 * through AddAlert, and id 0 holds the site-level findings of CheckGlobalErrors, which also sends
 * live HTTP requests when an HttpClient was given. PageComparisons fills each page's
 * PageComparisons map with text-similarity percentages, and CheckContentIdentity and
 * CheckForErrorsCanonicalStage3 then read that map, so comparisons must be computed first.
 * IsDuplicationExcusedByCanonical reads codes 1070–1079 already in the alert store, so its answer
 * depends on CheckForErrorsCanonicalStage1 having run for the pages involved.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using WebCrawler.Models.WebScanner;
using WebCrawler.Tools;
using Tools.Extensions;
using Tools.Models;

namespace WebCrawler.Services
{
    internal partial class CheckItem(ConcurrentDictionary<int, ConcurrentDictionary<int, int>> alerts, SettingService settingService, HttpClient httpClient = null)
    {
        /// <summary>
        /// ConcurrentDictionary is a reference type, so every alert written here lands in the
        /// caller's instance. The outer key is a page or URL id (0 for site-wide findings), the
        /// inner key is the alert code, and the value is how many times that code was raised.
        /// </summary>
        private ConcurrentDictionary<int, ConcurrentDictionary<int, int>> _alerts = alerts;
        /// <summary>
        /// Supplies the duplicate-check switch, the site protocol, domain and URL, and the request
        /// attempt count used below.
        /// </summary>
        private SettingService _settingService = settingService;
        /// <summary>
        /// Optional: when null, CheckGlobalErrors skips every network probe and GetHttpStatusCode
        /// returns 0.
        /// </summary>
        private HttpClient _httpClient = httpClient;
        /// <summary>
        /// Adds count to the counter for code under id, creating the inner dictionary on the first
        /// alert for that id. For example, AddAlert(5, 1000) called twice leaves _alerts[5][1000]
        /// at 2, and AddAlert(7, 5002, 3) adds 3 in one call.
        /// </summary>
        private void AddAlert(int id, int code, int? count = null)
        {
            // Most callers pass no count and record one occurrence; CheckForErrorsAnother passes
            // the number of offending links for 5002.
            count ??= 1;

            if (_alerts.TryGetValue(id, out ConcurrentDictionary<int, int> value))
            {
                // For an existing code the update adds count to the stored value; for a new code
                // it starts at count.
                value.AddOrUpdate(code, (int)count, (_, existingCount) => existingCount + (int)count);
            }
            else
            {
                // First alert for this id: the inner dictionary is built already holding the code
                // before it is attached to the outer store.
                ConcurrentDictionary<int, int> counters = new();
                counters.TryAdd(code, (int)count);
                _alerts.TryAdd(id, counters);
            }
        }
        /// <summary>
        /// Returns the share of from's elements that also appear in to, as a percentage. It is not
        /// symmetric: from = {1,2,3,4}, to = {1,2} gives 50, while the reverse gives 100.
        /// </summary>
        private double CalculateContentMatchPercentage(HashSet<int> from, HashSet<int> to)
        {
            int matchingCount = 0;

            foreach (int item in from)
            {
                if (to.Contains(item))
                {
                    matchingCount++;
                }
            }

            // Casting to double before dividing avoids integer division. An empty from gives 0/0 =
            // NaN, which fails every >= 80 test in PageComparisons.
            return (double)matchingCount / from.Count * 100;
        }

        /// <summary>
        /// Compares item's text hash set with every other page's set and records, on each side, the
        /// percentage of that side's hashes found in the other, but only when it reaches 80. Pages
        /// with no hash set are skipped on either side.
        /// </summary>
        public void PageComparisons(WebScannerPageModel item, WebScannerPageModel[] pages, WebScannerPageContentModel content)
        {
            if (content.TextHashSetInt != null)
            {
                foreach (var page in pages)
                {
                    // Skips the page itself and any page that already lists item, so a pair
                    // already recorded from the other direction is not recomputed.
                    if (item.Id != page.Id && !page.PageComparisons.ContainsKey(item.Id))
                    {
                        if (page.Content?.TextHashSetInt != null)
                        {
                            // percentageP is measured against item's own set and is stored on
                            // item; percentageI is measured against page's set and is stored on
                            // page. Example: item has 10 hashes, 9 of them in page's 20, so
                            // percentageP = 90 and percentageI = 45; only item records the match.
                            double percentageP = CalculateContentMatchPercentage(content.TextHashSetInt, page.Content.TextHashSetInt);
                            double percentageI = CalculateContentMatchPercentage(page.Content.TextHashSetInt, content.TextHashSetInt);

                            // TryAdd keeps the first value if the key is already present.
                            if (percentageP >= 80)
                            {
                                item.PageComparisons.TryAdd(page.Id, percentageP);
                            }

                            if (percentageI >= 80)
                            {
                                page.PageComparisons.TryAdd(item.Id, percentageI);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises 1150 for a page that has similar pages in PageComparisons, unless canonical
        /// following excuses all of them, and raises 1151 for a page with no similar pages whose
        /// TextLength is below 500.
        /// </summary>
        public void CheckContentIdentity(WebScannerPageModel page, WebScannerPageModel[] pages, WebScannerPageContentModel content, bool isFollowCanonical)
        {
            if (!page.PageComparisons.IsEmpty)
            {
                if (isFollowCanonical)
                {
                    // Only the pages already listed as similar in PageComparisons are passed as
                    // candidates.
                    if (!IsDuplicationExcusedByCanonical(page, [.. pages.Where(x => page.PageComparisons.ContainsKey(x.Id))], content, out int[] idPageList))
                    {
                        AddAlert(page.Id, 1150);
                    }

                    // The ids excused by canonical are removed from PageComparisons whatever the
                    // outcome, so later readers of the map, such as CheckForErrorsCanonicalStage3,
                    // see only the matches that were not excused.
                    if (idPageList != null)
                    {
                        foreach (var item in idPageList)
                        {
                            page.PageComparisons.TryRemove(item, out _);
                        }
                    }
                }
                else
                {
                    // Without canonical following, any recorded match is enough for 1150.
                    AddAlert(page.Id, 1150);
                }
            }
            else
            {
                if (content.TextLength < 500)
                {
                    AddAlert(page.Id, 1151);
                }
            }
        }

        /// <summary>
        /// Decides whether duplicates of page are accounted for by canonical links and outputs the
        /// ids it excused. If page's own canonical leads away from it and page has no code in
        /// 1070–1079, everything in its PageComparisons is excused. Otherwise each candidate is
        /// kept as a duplicate unless its own canonical leads away from itself and it has no
        /// 1070–1079 code. The result is true only when no candidate is kept.
        /// </summary>
        private bool IsDuplicationExcusedByCanonical(WebScannerPageModel page, WebScannerPageModel[] pages, WebScannerPageContentModel content, out int[] idPageList)
        {
            if (content.Canonical != null)
            {
                // Applies when page's canonical does not resolve to page itself.
                if (content.Canonical.Page?.Id != page.Id)
                {
                    // A 1070–1079 code from CheckForErrorsCanonicalStage1 means the canonical
                    // itself was flagged, and a flagged canonical does not excuse the page.
                    if (!_alerts.TryGetValue(page.Id, out ConcurrentDictionary<int, int>? value) || !value.Keys.Any(x => x >= 1070 && x < 1080))
                    {
                        // The excused ids come from page.PageComparisons, not from the pages
                        // argument, so title, description and H1 callers also get their comparison
                        // keys here.
                        idPageList = [.. page.PageComparisons.Keys];
                        return true;
                    }
                }
            }

            var stillDuplicateIds = pages.Where(x =>
            {
                if (x.Content?.Canonical != null)
                {
                    if (!_alerts.TryGetValue(x.Id, out ConcurrentDictionary<int, int> value) || !value.Keys.Any(a => a >= 1070 && a < 1080))
                    {
                        // A candidate whose canonical points to itself stays a duplicate; one
                        // whose canonical points elsewhere is excused.
                        return x.Content?.Canonical?.Page?.Id == x.Id;
                    }
                }

                // Candidates with no canonical, or with a flagged one, stay duplicates.
                return true;

            }).Select(x => x.Id).ToHashSet();

            // Example: candidates A (canonical to B, no flagged code) and B (canonical to itself).
            // A is excused and B stays, so idPageList = [A] and the method returns false.
            idPageList = pages.Where(x => !stillDuplicateIds.Contains(x.Id)).Select(x => x.Id).ToArray();

            if (!stillDuplicateIds.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks each page served as "text/sitemap" and files alerts under URL ids, not under the
        /// sitemap page's id.
        /// </summary>
        public void CheckForErrorsSiteMap(WebScannerModel webScanner)
        {
            foreach (var page in webScanner.Pages.Where(x => x.ContentType == "text/sitemap").ToArray())
            {
                // When the sitemap page itself is barred from indexing, 1104 goes to every URL id
                // that refers to it, and its entries are not examined.
                if (page.IsMetaTagProhibitsIndexing || page.IsXRobotsTagProhibitsIndexing || page.RobotsRulesProhibitsIndexing != null)
                {
                    foreach (var id in page.UrlOriginals.Keys)
                    {
                        AddAlert(id, 1104);
                        continue;
                    }
                }
                else
                {
                    if (page.Content?.OriginalUrlListInPage != null)
                    {
                        // For each listed URL, the first failing condition records its code and
                        // the later checks for that URL are skipped.
                        foreach (var item in page.Content.OriginalUrlListInPage.Values)
                        {
                            // Entries that do not start with "http" get 1103.
                            if (!item.Original.StartsWith("http"))
                            {
                                AddAlert(item.Id, 1103);
                                continue;
                            }

                            // Entries whose page was never resolved get no alert.
                            if (item.Page != null)
                            {
                                if (item.Page.IsInternal)
                                {
                                    // The test is strictly greater than 400, so a status of
                                    // exactly 400 falls through to the redirect and indexing
                                    // checks.
                                    if (item.Page.StatusCode > 400)
                                    {
                                        AddAlert(item.Id, 1101);
                                        continue;
                                    }
                                    else
                                    {
                                        if (item.Page.StatusCode is 301 or 302 or 307 or 308)
                                        {
                                            AddAlert(item.Id, 1105);
                                            continue;
                                        }
                                        else
                                        {
                                            if (item.Page.IsMetaTagProhibitsIndexing || item.Page.IsXRobotsTagProhibitsIndexing || item.Page.RobotsRulesProhibitsIndexing != null)
                                            {
                                                AddAlert(item.Id, 1102);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Listed URLs that lead to external pages get 1100.
                                    AddAlert(item.Id, 1100);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Validates a page's Open Graph data and records alerts under the page's id. Within each
        /// URL the checks form a chain: syntax error, then status other than 200, then content
        /// type. Only the first failure in the chain is recorded.
        /// </summary>
        public void CheckForErrorsOpenGraph(WebScannerPageModel page, WebScannerPageContentModel content, WebScannerModel project)
        {
            // A page with no Open Graph data gets only 10000 and no further checks.
            if (content.OpenGraph == null)
            {
                AddAlert(page.Id, 10000);
            }
            else
            {
                if (content.OpenGraph.Title == null)
                {
                    AddAlert(page.Id, 10020);
                }
                else
                {
                    // A missing title gets 10020 and one longer than 60 characters gets 10021, so
                    // at most one of the two is recorded.
                    if (content.OpenGraph.Title?.Length > 60)
                    {
                        AddAlert(page.Id, 10021);
                    }
                }

                // A missing description is not flagged; only one longer than 160 characters is.
                if (content.OpenGraph.Description?.Length > 160)
                {
                    AddAlert(page.Id, 10030);
                }

                if (content.OpenGraph.Locale != null)
                {
                    // The locale must be two lowercase letters, an underscore and two uppercase
                    // letters: "en_US" passes, while "en-US" and "EN_us" fail.
                    if (!RegexLocale().IsMatch(content.OpenGraph.Locale))
                    {
                        AddAlert(page.Id, 10050);
                    }
                }

                if (content.OpenGraph.LocaleAlternate?.Count > 0)
                {
                    foreach (var item in content.OpenGraph.LocaleAlternate)
                    {
                        if (!RegexLocale().IsMatch(item))
                        {
                            AddAlert(page.Id, 10055);
                            // The break means a page gets at most one 10055, however many
                            // alternates fail.
                            break;
                        }
                    }
                }

                // The og:url chain: missing gives 10040, a syntax error 10041, a status other than
                // 200 gives 10042, and a content type other than "text/html" gives 10043.
                if (content.OpenGraph.Url == null)
                {
                    AddAlert(page.Id, 10040);
                }
                else
                {
                    if (content.OpenGraph.Url.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.Syntax))
                    {
                        AddAlert(page.Id, 10041);
                    }
                    else
                    {
                        if (content.OpenGraph.Url.Status != 200)
                        {
                            AddAlert(page.Id, 10042);
                        }
                        else
                        {
                            if (content.OpenGraph.Url.ContentType != "text/html")
                            {
                                AddAlert(page.Id, 10043);
                            }
                        }
                    }
                }

                if (content.OpenGraph.Type == null)
                {
                    AddAlert(page.Id, 10010);
                }
                else
                {
                    // A type that is present but parsed as Unknown gets 10011; a missing one gets
                    // 10010.
                    if (content.OpenGraph.Type == WebScannerOpenGraphTypeEnum.Unknown)
                    {
                        AddAlert(page.Id, 10011);
                    }
                }

                if (content.OpenGraph.Images == null)
                {
                    AddAlert(page.Id, 10100);
                }
                else
                {
                    // Alerts are counted per image, so two images with the same problem leave a
                    // count of 2 under that code.
                    foreach (var item in content.OpenGraph.Images)
                    {
                        // The first failure among syntax, status and content type of the main
                        // image URL skips all remaining checks for that image.
                        if (item.Url.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.Syntax))
                        {
                            AddAlert(page.Id, 10101);
                            continue;
                        }

                        if (item.Url.Status != 200)
                        {
                            AddAlert(page.Id, 10102);
                            continue;
                        }

                        // A null content type makes the comparison null rather than false, so an
                        // image URL with no reported type is not flagged.
                        if (item.Url.ContentType?.StartsWith("image/") == false)
                        {
                            AddAlert(page.Id, 10103);
                            continue;
                        }

                        // The secure URL runs its own chain (syntax, then a NotHttps error, then
                        // status, then content type). A failure there does not stop the type and
                        // size checks that follow.
                        if (item.SecureUrl != null)
                        {
                            if (item.SecureUrl.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.Syntax))
                            {
                                AddAlert(page.Id, 10110);
                            }
                            else
                            {
                                if (item.SecureUrl.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.NotHttps))
                                {
                                    AddAlert(page.Id, 10111);
                                }
                                else
                                {
                                    if (item.SecureUrl.Status != 200)
                                    {
                                        AddAlert(page.Id, 10112);
                                    }
                                    else
                                    {
                                        if (item.SecureUrl.ContentType?.StartsWith("image/") == false)
                                        {
                                            AddAlert(page.Id, 10113);
                                        }
                                    }
                                }
                            }
                        }

                        if (item.Type != null)
                        {
                            // A declared type outside "image/" gets 10120; otherwise it must equal
                            // the served types, so "image/png" declared but "image/jpeg" served
                            // gives 10121.
                            if (!item.Type.StartsWith("image/"))
                            {
                                AddAlert(page.Id, 10120);
                            }
                            else
                            {
                                if (item.Type != item.Url.ContentType)
                                {
                                    AddAlert(page.Id, 10121);
                                }

                                if (item.SecureUrl?.ContentType != null)
                                {
                                    if (item.Type != item.SecureUrl.ContentType)
                                    {
                                        AddAlert(page.Id, 10122);
                                    }
                                }
                            }
                        }

                        // Entered only when the main URL has no errors and both declared
                        // dimensions are present. The declared size is then compared with the
                        // measured size of each URL that answered 200.
                        if (item.Url.Errors.Count == 0 && item != null && item.Height != null && item.Width != null)
                        {
                            int? height = item.Height;
                            int? width = item.Width;

                            if (height == null)
                            {
                                AddAlert(page.Id, 10132);
                            }

                            if (width == null)
                            {
                                AddAlert(page.Id, 10133);
                            }

                            if (height != null && width != null)
                            {
                                if (item.Url != null && item.Url.Errors.Count == 0)
                                {
                                    if (item.Url.Status != null && item.Url.Status == 200)
                                    {
                                        if (height != item.Url.Height || width != item.Url.Width)
                                        {
                                            AddAlert(page.Id, 10104);
                                        }
                                    }
                                }

                                if (item.SecureUrl != null && item.SecureUrl.Errors.Count == 0)
                                {
                                    if (item.SecureUrl.Status != null && item.SecureUrl.Status == 200)
                                    {
                                        if (height != item.SecureUrl.Height || width != item.SecureUrl.Width)
                                        {
                                            AddAlert(page.Id, 10114);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when the URL has errors or a dimension is missing; a height
                            // without a width gives 10131, and a width without a height gives
                            // 10130.
                            if (item != null && item.Height != null && item.Width == null)
                            {
                                AddAlert(page.Id, 10131);
                            }

                            if (item != null && item.Height == null && item.Width != null)
                            {
                                AddAlert(page.Id, 10130);
                            }
                        }

                        // The accepted ranges are inclusive: height 315–630 and width 600–1200. A
                        // null measurement matches neither bound, so 1200×630 passes, 1600×900
                        // fails, and an unmeasured image raises nothing.
                        bool isUrlSizeOutOfRange = item.Url.Height is < 315 or > 630 || item.Url.Width is < 600 or > 1200;
                        bool isSecureUrlSizeOutOfRange = item.SecureUrl?.Height is < 315 or > 630 || item.SecureUrl?.Width is < 600 or > 1200;

                        if (isUrlSizeOutOfRange)
                        {
                            AddAlert(page.Id, 10105);
                        }

                        if (isSecureUrlSizeOutOfRange)
                        {
                            AddAlert(page.Id, 10115);
                        }
                    }
                }

                // Video: a syntax error gives 10201, a status other than 200 gives 10202, and the
                // secure URL and type checks run only after the main URL passes both.
                if (content.OpenGraph.Video != null)
                {
                    if (content.OpenGraph.Video.Url.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.Syntax))
                    {
                        AddAlert(page.Id, 10201);
                    }
                    else
                    {
                        if (content.OpenGraph.Video.Url.Status != 200)
                        {
                            AddAlert(page.Id, 10202);
                        }
                        else
                        {
                            if (content.OpenGraph.Video.SecureUrl != null)
                            {
                                if (content.OpenGraph.Video.SecureUrl.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.Syntax))
                                {
                                    AddAlert(page.Id, 10210);
                                }
                                else
                                {
                                    if (content.OpenGraph.Video.SecureUrl.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.NotHttps))
                                    {
                                        AddAlert(page.Id, 10211);
                                    }
                                    else if (content.OpenGraph.Video.SecureUrl.Status != 200)
                                    {
                                        AddAlert(page.Id, 10212);
                                    }
                                }
                            }

                            if (content.OpenGraph.Video.Type != null)
                            {
                                // The declared type must equal the content type the main URL
                                // reported; any mismatch, including a null one, gives 10221.
                                if (content.OpenGraph.Video.Type != content.OpenGraph.Video.Url.ContentType)
                                {
                                    AddAlert(page.Id, 10221);
                                }

                                if (content.OpenGraph.Video.SecureUrl?.ContentType != null)
                                {
                                    if (content.OpenGraph.Video.Type != content.OpenGraph.Video.SecureUrl.ContentType)
                                    {
                                        AddAlert(page.Id, 10222);
                                    }
                                }
                            }
                        }
                    }
                }

                // Audio uses the same structure as video, with codes in the 10300s.
                if (content.OpenGraph.Audio != null)
                {
                    if (content.OpenGraph.Audio.Url.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.Syntax))
                    {
                        AddAlert(page.Id, 10301);
                    }
                    else
                    {
                        if (content.OpenGraph.Audio.Url.Status != 200)
                        {
                            AddAlert(page.Id, 10302);
                        }
                        else
                        {
                            if (content.OpenGraph.Audio.SecureUrl != null)
                            {
                                if (content.OpenGraph.Audio.SecureUrl.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.Syntax))
                                {
                                    AddAlert(page.Id, 10310);
                                }
                                else
                                {
                                    if (content.OpenGraph.Audio.SecureUrl.Errors.Contains(WebScannerOpenGraphUrlErrorEnum.NotHttps))
                                    {
                                        AddAlert(page.Id, 10311);
                                    }
                                    else if (content.OpenGraph.Audio.SecureUrl.Status != 200)
                                    {
                                        AddAlert(page.Id, 10312);
                                    }
                                }
                            }

                            if (content.OpenGraph.Audio.Type != null)
                            {
                                if (content.OpenGraph.Audio.Type != content.OpenGraph.Audio.Url.ContentType)
                                {
                                    AddAlert(page.Id, 10321);
                                }

                                if (content.OpenGraph.Audio.SecureUrl?.ContentType != null)
                                {
                                    if (content.OpenGraph.Audio.Type != content.OpenGraph.Audio.SecureUrl.ContentType)
                                    {
                                        AddAlert(page.Id, 10322);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks run in priority order, and most failures return early, so at most one of these
        /// structural codes is recorded. The exception is 1078, which can be added alongside one
        /// later code. All codes here fall in 1070–1079, the range read by
        /// IsDuplicationExcusedByCanonical.
        /// </summary>
        public void CheckForErrorsCanonicalStage1(WebScannerPageModel page, WebScannerPageContentModel content, UrlTool urlTool)
        {
            if (content.Canonical == null)
            {
                return;
            }

            if (content.Canonical.Error == ProjectPageCanonicalErrorEnum.TooMuch)
            {
                AddAlert(page.Id, 1076);
                return;
            }

            if (content.Canonical.Error == ProjectPageCanonicalErrorEnum.NotAbsolute)
            {
                AddAlert(page.Id, 1077);
                return;
            }

            if (content.Canonical.Error == ProjectPageCanonicalErrorEnum.AnotherResource)
            {
                AddAlert(page.Id, 1073);
                return;
            }

            // 1078 does not return, so it can be joined by one of the following codes.
            if (content.Canonical?.Page != null)
            {
                if (!urlTool.IsHumanReadableUrl(content.Canonical.Url, true))
                {
                    AddAlert(page.Id, 1078);
                }

                if (content.Canonical.Page.RobotsRulesProhibitsIndexing != null || content.Canonical.Page.IsXRobotsTagProhibitsIndexing || content.Canonical.Page.IsMetaTagProhibitsIndexing)
                {
                    AddAlert(page.Id, 1079);
                    return;
                }

                if (content.Canonical.Page.StatusCode is 301 or 302 or 307 or 308)
                {
                    AddAlert(page.Id, 1070);
                    return;
                }
                else
                {
                    if (content.Canonical.Page.StatusCode >= 400)
                    {
                        AddAlert(page.Id, 1071);
                        return;
                    }
                    else
                    {
                        // A chained canonical, where this page points to B and B's own canonical
                        // resolves to another page C, gets 1072.
                        if (content.Canonical.Page.Content?.Canonical?.Page != null)
                        {
                            if (content.Canonical.Page.Id != content.Canonical.Page?.Content.Canonical.Page?.Id)
                            {
                                AddAlert(page.Id, 1072);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when duplicate checking is enabled, and reads page.PageComparisons, so
        /// comparisons and CheckContentIdentity's removals should already be in place.
        /// </summary>
        public void CheckForErrorsCanonicalStage3(WebScannerPageModel page, WebScannerPageContentModel content, UrlTool urlTool)
        {
            if (content.Canonical == null)
            {
                return;
            }

            if (_settingService.Settings.Scanner.ChecksDuplicatePages)
            {
                // item is the canonical target's own canonical page. The checks continue only when
                // that page resolves and answered 200.
                if (content.Canonical.Page?.Content?.Canonical?.Page is WebScannerPageModel item)
                {
                    if (item.StatusCode == 200)
                    {
                        // A canonical to another page that is not listed as similar content gets
                        // 1074.
                        if (content.Canonical.Page.Id != page.Id && !page.PageComparisons.ContainsKey(content.Canonical.Page.Id))
                        {
                            AddAlert(page.Id, 1074);
                        }
                        else
                        {
                            // Otherwise, a page whose text is longer than its canonical target's
                            // gets 1075; a missing target content counts as length 0.
                            if (content.TextLength > (content.Canonical.Page.Content?.TextLength ?? 0))
                            {
                                AddAlert(page.Id, 1075);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each image element whose alt attribute is missing or blank adds one to code 1000, so the
        /// counter equals the number of such images.
        /// </summary>
        public void CheckForErrorsImagesTag(WebScannerPageModel page, WebScannerPageContentModel content)
        {
            if (content.ImageList != null)
            {
                foreach (var item in content.ImageList)
                {
                    if (string.IsNullOrWhiteSpace(item.GetAttribute("alt")))
                    {
                        AddAlert(page.Id, 1000);
                    }
                }
            }
        }

        public void CheckForErrorsTitleTag(WebScannerPageModel page, WebScannerPageModel[] pages, WebScannerPageContentModel content, bool isFollowCanonical)
        {
            // No title element at all gives 1010 (the else branch at the end), the same code as a
            // blank single title; more than one gives 1011.
            if (content.TitleCount > 0)
            {
                if (content.TitleCount > 1)
                {
                    AddAlert(page.Id, 1011);
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(content.Title))
                    {
                        AddAlert(page.Id, 1010);
                    }
                    else
                    {
                        // Length bounds are inclusive: 30 to 80 characters pass, so a 29-character
                        // title gets 1013.
                        if (content.Title.Length is < 30 or > 80)
                        {
                            AddAlert(page.Id, 1013);
                        }

                        // The matches leave out the page itself: IsDuplicationExcusedByCanonical
                        // takes only the other candidates, as in CheckContentIdentity. When
                        // canonicals are followed, a duplicate is excused if
                        // IsDuplicationExcusedByCanonical returns true.
                        var duplicatePages = pages.Where(x => x.Id != page.Id && x.Content?.TitleHash == content.TitleHash ).ToArray();

                        if (isFollowCanonical)
                        {
                            if (duplicatePages.Any(x => x.Id != page.Id) && !IsDuplicationExcusedByCanonical(page, duplicatePages, content, out _))
                            {
                                AddAlert(page.Id, 1014);
                            }
                        }
                        else
                        {
                            if (duplicatePages.Any(x => x.Id != page.Id))
                            {
                                AddAlert(page.Id, 1014);
                            }
                        }
                    }
                }
            }
            else
            {
                AddAlert(page.Id, 1010);
            }
        }

        /// <summary>
        /// Validates the meta description: it must not be blank, its length is checked, it must be
        /// unique across pages by hash (unless canonical following excuses the duplicates), and it
        /// must not equal the title.
        /// </summary>
        public void CheckForErrorsMetaTag(WebScannerPageModel page,WebScannerPageModel[] pages, WebScannerPageContentModel content, bool isFollowCanonical)
        {
            if (string.IsNullOrWhiteSpace(content.Description))
            {
                AddAlert(page.Id, 1030);
            }
            else
            {
                // Both length codes can fire together: a 260-character description gets 1033 and
                // 1036, and a 200-character one gets only 1033.
                if (content.Description.Length is < 140 or > 180)
                {
                    AddAlert(page.Id, 1033);
                }

                if (content.Description.Length > 250)
                {
                    AddAlert(page.Id, 1036);
                }

                var duplicatePages = pages.Where(x => x.Id != page.Id && x.Content?.DescriptionHash == content.DescriptionHash ).ToArray();

                if (isFollowCanonical)
                {
                    if (duplicatePages.Any(x => x.Id != page.Id) && !IsDuplicationExcusedByCanonical(page, duplicatePages, content, out _))
                    {
                        AddAlert(page.Id, 1034);
                    }
                }
                else
                {
                    if (duplicatePages.Any(x => x.Id != page.Id))
                    {
                        AddAlert(page.Id, 1034);
                    }
                }

                if (content.Title != null)
                {
                    // 1035 compares hashes, so it fires when the title and description hash the
                    // same.
                    if (content.TitleHash == content.DescriptionHash)
                    {
                        AddAlert(page.Id, 1035);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the H1 text, H1 count, its uniqueness against the title and other pages, and the
        /// heading order. The order walk runs only when H1 text exists and HList is an array.
        /// </summary>
        public void CheckForErrorsH1Tag(WebScannerPageModel page, WebScannerPageModel[] pages, WebScannerPageContentModel content, bool isFollowCanonical)
        {
            if (string.IsNullOrWhiteSpace(content.H1))
            {
                AddAlert(page.Id, 1040);
            }
            else
            {
                if (content.HList is HtmlElement[] list)
                {
                    // With more than one h1 the page gets 1042, and the title and duplicate checks
                    // are skipped, but the order walk still runs.
                    if (list.Count(x => x.Name == "h1") > 1)
                    {
                        AddAlert(page.Id, 1042);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(content.Title) && content.TitleHash == content.H1Hash)
                        {
                            AddAlert(page.Id, 1043);
                        }

                        var duplicatePages = pages.Where(x => x.Id != page.Id && x.Content?.H1Hash == content.H1Hash).ToArray();

                        if (isFollowCanonical)
                        {
                            if (duplicatePages.Any(x => x.Id != page.Id) && !IsDuplicationExcusedByCanonical(page, duplicatePages, content, out _))
                            {
                                AddAlert(page.Id, 1044);
                            }
                        }
                        else
                        {
                            if (duplicatePages.Any(x => x.Id != page.Id))
                            {
                                AddAlert(page.Id, 1044);
                            }
                        }
                    }

                    // Starting at 2 lets a leading h2 or h3 pass the step test.
                    int previousLevel = 2;

                    // Headings are put in document order before the walk; the h1 count above is
                    // taken before sorting.
                    list = list.OrderBy(x => x.Position).ToArray();

                    for (int i = 0; i < list.Length; i++)
                    {
                        // Any name outside h1–h6 maps to 10, which can never be within one level
                        // of an accepted level, so it always ends the walk with 1056.
                        int level = list[i].Name switch { "h1" => 1, "h2" => 2, "h3" => 3, "h4" => 4, "h5" => 5, "h6" => 6, _ => 10 };

                        // A leading h1 is skipped without updating previousLevel.
                        if (!(i == 0 && level == 1))
                        {
                            // A first heading other than h1, on a page that has an h1 later, gets
                            // 1055.
                            if (i == 0 && level != 1)
                            {
                                if (list.Any(x => x.Name == "h1"))
                                {
                                    AddAlert(page.Id, 1055);
                                }
                            }

                            // An h2 is always accepted; any other level must equal the previous
                            // level or differ from it by one. Example: h1, h2, h4 — the h4 has
                            // level 4 and previousLevel 2, so it gets 1056 and the walk stops at
                            // this first jump.
                            if (level != 2 && level != previousLevel && level != previousLevel + 1 && level != previousLevel - 1)
                            {
                                AddAlert(page.Id, 1056);
                                return;
                            }
                            else
                            {
                                previousLevel = level;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Covers miscellaneous per-page checks: response time, outgoing and incoming links,
        /// insecure internal links on an https site, and URL depth.
        /// </summary>
        public void CheckForErrorsAnother(WebScannerPageModel page, WebScannerPageModel[] pages, WebScannerPageContentModel content)
        {
            if (page.ResponseTime > 1000)
            {
                AddAlert(page.Id, 5000);
            }

            // Entries whose URL never resolved to a page appear here as null.
            var pageList = content.OriginalUrlListInPage?.Values.Select(x => x.Page).ToArray();

            // 5001 is raised when the page has no link list or links to no other internal page
            // that answered 200 with "text/html".
            if (pageList == null || pageList.Any(x => x is WebScannerPageModel item && item.IsInternal && item.StatusCode == 200 && item.ContentType == "text/html" && item.Id != page.Id) is false)
            {
                AddAlert(page.Id, 5001);
            }

            if (pageList != null && _settingService.Settings.Website.Protocol == "https")
            {
                // Counts internal links whose normalized URL starts with "http:"; the count goes
                // into 5002 as the occurrence count.
                var countLinksOfHttp = pageList.Count(x => x != null && x.IsInternal && x.UrlNormalized.StartsWith("http:"));
                if (countLinksOfHttp > 0)
                {
                    AddAlert(page.Id, 5002, countLinksOfHttp);
                }
            }

            // Depth is the number of slashes in the path, without the query and without trailing
            // slashes. "/a/b/c/d/e/f/g" has 7 and gets 5004, "/a/b/c/d/e/f/" trims to 6 and
            // passes, and only the part before the "?" is counted.
            if (page.UrlNormalized.Contains('?'))
            {
                if (page.UrlNormalized[..page.UrlNormalized.IndexOf('?')].TrimEnd('/').Count(x => x == '/') > 6)
                {
                    AddAlert(page.Id, 5004);
                }
            }
            else
            {
                if (page.UrlNormalized.TrimEnd('/').Count(x => x == '/') > 6)
                {
                    AddAlert(page.Id, 5004);
                }
            }

            // Counts references to this page's original URL ids in other pages' link lists,
            // stopping once five are reached at a page boundary.
            var keysCurrent = page.UrlOriginals.Keys;

            int linkCount = 0;
            foreach (var item in pages)
            {
                // The check happens per page, so one page holding several of the ids can push the
                // count past five before the loop stops.
                if (linkCount == 5)
                {
                    break;
                }

                foreach (var id in keysCurrent)
                {
                    if (item.Content?.OriginalUrlListInPage?.ContainsKey(id) == true)
                    {
                        linkCount++;
                    }
                }
            }

            // Fewer than five references gives 5005.
            if (linkCount < 5)
            {
                AddAlert(page.Id, 5005);
            }
        }
        /// <summary>
        /// Flags each stored URL that leads to an internal page with a nonzero status code and does
        /// not pass the human-readability check; the alert goes under the URL's id.
        /// </summary>
        public void CheckForErrorsUrls(WebScannerModel webScanner, UrlTool urlTool)
        {
            foreach (var url in webScanner.UrlStorage.Values)
            {
                if (url.Page?.IsInternal == true && url.Page.StatusCode != 0)
                {
                    if (!urlTool.IsHumanReadableUrl(url.Page.UrlNormalized, false))
                    {
                        AddAlert(url.Id, 5003);
                    }
                }
            }
        }

        public void CheckForErrorsRedirects(WebScannerModel webScanner)
        {
            if (webScanner.TreeRedirects == null || webScanner.TreeRedirects.Length == 0)
            {
                return;
            }

            // Per redirect tree: an endpoint that still redirects gets 1501. Otherwise an endpoint
            // at or above 400 gets 1500, and a pathway of more than two entries gets 1502 (for
            // example, three entries).
            foreach (var tree in webScanner.TreeRedirects)
            {
                if (tree.EndPoint.StatusCode is 301 or 302 or 307 or 308)
                {
                    AddAlert(tree.Id, 1501);
                }
                else
                {
                    if (tree.EndPoint.StatusCode >= 400)
                    {
                        AddAlert(tree.Id, 1500);
                    }

                    if (tree.Pathway.Length > 2)
                    {
                        AddAlert(tree.Id, 1502);
                    }
                }
            }
        }

        /// <summary>
        /// Site-wide checks, all recorded under id 0. The root-page indexing check always runs, and
        /// the HTTP probes run only when an HttpClient was supplied.
        /// </summary>
        public async Task CheckGlobalErrors(WebScannerModel webScanner)
        {
            if (webScanner.Pages?.FirstOrDefault(x => x.UrlNormalized == "/") is WebScannerPageModel rootPage)
            {
                // 100004 needs all three indexing prohibitions at once on the page whose
                // normalized URL is "/".
                if (rootPage.RobotsRulesProhibitsIndexing != null && rootPage.IsXRobotsTagProhibitsIndexing && rootPage.IsMetaTagProhibitsIndexing)
                {
                    AddAlert(0, 100004);
                }
            }

            if (_httpClient != null)
            {
                // On an https site, the plain-http domain must answer exactly 301. No response
                // yields 0 from GetHttpStatusCode, so it also raises 100003.
                if (_settingService.Settings.Website.Protocol == "https" && await GetHttpStatusCode("http://" + _settingService.Settings.Website.Domain) != 301)
                {
                    AddAlert(0, 100003);
                }

                if (_settingService.Settings.Website.Domain.StartsWith("www"))
                {
                    int statusCode = await GetHttpStatusCode(_settingService.Settings.Website.Protocol + "://" + _settingService.Settings.Website.Domain[4..]);
                    if (statusCode >= 200 && statusCode < 300)
                    {
                        AddAlert(0, 100001);
                    }
                }
                else
                {
                    int statusCode = await GetHttpStatusCode(_settingService.Settings.Website.Protocol + "://www." + _settingService.Settings.Website.Domain);
                    if (statusCode >= 200 && statusCode < 300)
                    {
                        AddAlert(0, 100000);
                    }
                }

                int multipleSlashesStatusCode = await GetHttpStatusCode(_settingService.Settings.Website.Url + "///");
                // This parses as (code is 301 or 302 or 307 or 308) is false, so any answer other
                // than these redirects, including 0 for no response, raises 100002.
                if (multipleSlashesStatusCode is 301 or 302 or 307 or 308 is false)
                {
                    AddAlert(0, 100002);
                }

                string? sitemapUrl = null;
                // A missing or non-200 robots.txt gives 100010; a 200 one is scanned for a sitemap
                // location.
                using (var resRobots = await _httpClient.GetByAttemptAsync(_settingService.Settings.Website.Url + "/robots.txt", _settingService.Settings.Scanner.Attempts))
                {
                    if (resRobots is null || resRobots.StatusCode != HttpStatusCode.OK)
                    {
                        AddAlert(0, 100010);
                    }
                    else if (resRobots.StatusCode == HttpStatusCode.OK)
                    {
                        string[] lines = (await resRobots.Content.ReadAsStringAsync()).Split("\n", StringSplitOptions.RemoveEmptyEntries);
                        if (lines.FirstOrDefault(x => x.StartsWith("Sitemap:")) is string sitemapLine)
                        {
                            // Remove(0, 8) drops the "Sitemap:" prefix and Trim removes the spaces
                            // and any carriage return left by splitting on "\n". Only an absolute
                            // http or https value is kept.
                            sitemapUrl = sitemapLine.Remove(0, 8).Trim();
                            sitemapUrl = sitemapUrl.StartsWith("http") ? sitemapUrl : null;
                        }
                    }

                    // Without a usable Sitemap line, the default "/sitemap.xml" under the site URL
                    // is fetched instead.
                    using var resSitemap = await _httpClient.GetByAttemptAsync(sitemapUrl != null ? sitemapUrl : _settingService.Settings.Website.Url + "/sitemap.xml", _settingService.Settings.Scanner.Attempts);
                    {
                        // The sitemap must answer 200 with media type "text/xml" or
                        // "application/xml"; anything else, or no response, raises 100020.
                        if (resSitemap is null || resSitemap.StatusCode != HttpStatusCode.OK
                            || resSitemap.Content.Headers?.ContentType?.MediaType is "text/xml" or "application/xml" is false)
                        {
                            AddAlert(0, 100020);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the numeric status of a GET to url using the configured attempt count, or 0 when
        /// there is no client or no response.
        /// </summary>
        private async Task<int> GetHttpStatusCode(string url)
        {
            int code = 0;
            if (_httpClient != null)
            {
                using (var response = await _httpClient.GetByAttemptAsync(url, _settingService.Settings.Scanner.Attempts))
                {
                    code = (int?)response?.StatusCode ?? 0;
                }
            }

            return code;
        }

        /// <summary>
        /// Matches a locale such as "fr_FR": two lowercase letters, an underscore and two uppercase
        /// letters, anchored at both ends.
        /// </summary>
        [GeneratedRegex("^[a-z]{2}_[A-Z]{2}$")]
        private static partial Regex RegexLocale();
    }
}
