/*
 * Holds the loaded project and runs the crawl that fills a scanner model. RunScanner seeds a
 * shared page map with the site root and sitemap addresses. It then starts one dispatcher task,
 * which filters pages from a buffer bag into a processing bag, and a configured number of worker
 * tasks. The workers fetch each page, follow redirect chains, parse HTML or sitemap XML, and
 * register new links as further buffered pages. Every processed or skipped page is reported
 * through a callback with the current counters. The Load methods read pages, URLs and redirects
 * from the project database into Project, and the filter getters select from those collections
 * using alert id sets.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Tools;
using Tools.Extensions;
using Tools.Models;
using WC.Data.Entities;
using WebCrawler.Extensions;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Models.MainWindow;
using WebCrawler.Models.Project;
using WebCrawler.Models.WebScanner;
using WebCrawler.Tools;

namespace WebCrawler.Services
{
    /// <summary>
    /// Сервис сканирования
    /// </summary>
    public partial class ProjectService
    {
        /// <summary>
        /// Информация о проекте
        /// </summary>
        public ProjectModel Project;

        /// <summary>
        /// Массив редиректов
        /// </summary>
        public PageRedirectModel[]? TreeRedirects;

        /// <summary>
        /// Services passed in through the constructor and used below: settings for the project id,
        /// data for database contexts, robots for sitemaps and rules, alerts for id sets by code or
        /// type, and license for the page limit.
        /// </summary>
        private readonly SettingService _settingService;
        private readonly DataService _dataService;
        private readonly RobotsService _robotsService;
        private readonly AlertService _alertService;
        private readonly LicenseService _licenseService;

        public ProjectService(SettingService settingService, RobotsService robotsService, AlertService alertService, LicenseService licenseService, DataService dataService)
        {
            _settingService = settingService;
            _robotsService = robotsService;
            _alertService = alertService;
            _licenseService = licenseService;
            _dataService = dataService;

            // Project starts as a new model rather than null, so the getters can read
            // Project.Pages and Project.UrlDictionary without first testing Project itself, even
            // before anything is loaded.
            Project = new ProjectModel();
        }


        /// <summary>
        /// Очистка
        /// </summary>
        public void Clear()
        {
            // Resets the project through its own Clear and drops the redirect array, so
            // GetRedirectsByFilter returns an empty array until TreeRedirects is set again.
            Project.Clear();
            TreeRedirects = null;
        }


        /// <summary>
        /// Получить массив страниц по фильтру
        /// </summary>
        /// <param name="filter">Фильтр</param>
        /// <returns>Массив страниц, которые исходя из фильтра, нужно вывести на экран</returns>
        public ProjectPageModel[] GetPagesByFilter(FilterPageModel filter)
        {
            // With neither a code nor a type in the filter no page can match, so the method
            // returns early instead of scanning every page.
            if (!filter.ContentAlertCode.HasValue && !filter.ContentAlertType.HasValue)
            {
                return [];
            }

            // Collects page ids from both alert lookups. A code and a type together give the union
            // of their ids, not the intersection: ids {1,2} by code and {2,5} by type allow
            // {1,2,5}.
            HashSet<int> allowedIds = [];

            // An unknown code adds nothing and does not throw, because TryGetValue is used; the
            // type lookup below behaves the same way.
            if (filter.ContentAlertCode.HasValue
                && _alertService.IdHashSetByCodeDictionary.TryGetValue(filter.ContentAlertCode.Value, out HashSet<int>? codeIds))
            {
                allowedIds.UnionWith(codeIds);
            }

            if (filter.ContentAlertType.HasValue
                && _alertService.IdHashSetByTypeDictionary.TryGetValue(filter.ContentAlertType.Value, out HashSet<int>? typeIds))
            {
                allowedIds.UnionWith(typeIds);
            }

            // Beyond the id test, only internal HTML pages with status 200–299 or exactly 403 are
            // kept, so 204 passes while 301 and 404 do not. A null Pages array, meaning nothing is
            // loaded, yields an empty array.
            return Project.Pages?.Where(x => allowedIds.Contains(x.Id) && x is { IsInternal: true, ContentType: "text/html", StatusCode: >= 200 and (< 300 or 403) }).ToArray() ?? [];
        }

        /// <summary>
        /// Получить URL-адреса (вхождения URL-адресов) из фильтра
        /// </summary>
        /// <param name="filter">Фильтр записей</param>
        /// <returns>Список URL-адресов (вхождений URL-адресов)</returns>
        public PageInternalModel[] GetInternalUrlsByFilter(FilterPageInternalModel filter)
        {
            // Filled by one of two branches. With an alert code it gets at most one entry per
            // alert id; otherwise it gets one entry per original URL of every internal page, minus
            // the URLs reached only from redirects.
            List<PageInternalModel> result = [];

            // Without a loaded URL dictionary both branches would fail on lookups, so in that case
            // the method returns an empty array.
            if (Project.UrlDictionary != null)
            {
                if (filter.ContentAlertCode.HasValue)
                {
                    if (_alertService.IdHashSetByCodeDictionary.TryGetValue(filter.ContentAlertCode.Value, out HashSet<int>? alertIdHashSet))
                    {
                        foreach (int id in alertIdHashSet)
                        {
                            // Here alert ids are used as URL ids, the keys of UrlDictionary. The
                            // indexer throws KeyNotFoundException for an id that was not loaded,
                            // and nothing in this method catches it.
                            ProjectUrlModel url = Project.UrlDictionary[id];

                            // Проекция первого вхождения страницы с id из HashSet
                            ProjectPageModel? page = Project.Pages?.FirstOrDefault(x => x.UrlOriginalIdArray.Any(a => a == id));
                            // The page used is the first whose original URL ids contain this id.
                            // An id with no such page adds nothing, so the result can be shorter
                            // than the alert id set.
                            if (page != null)
                            {
                                // Each entry pairs the URL's own id and path with the owning
                                // page's status, timings and indexing data, so two URLs of one
                                // page share those values.
                                result.Add(new PageInternalModel
                                {
                                    Id = page.Id,
                                    UrlId = url.Id,
                                    UrlOriginal = url.Path,
                                    UrlNormalized = page.UrlNormalized,
                                    StatusCode = page.StatusCode,
                                    ResponseTime = page.ResponseTime,
                                    DownloadTime = page.DownloadTime,
                                    WhoProhibitsIndexing = page.WhoProhibitsIndexing,
                                    Error = page.Error
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Gathers every URL id linked from pages with a redirect status (301, 302, 307
                    // or 308). The is-pattern binds before &&, so the null test on the link set
                    // applies to all four codes.
                    HashSet<int>? redirectUrlListInPage = Project.Pages?.Where(x => x.StatusCode is 301 or 302 or 307 or 308 && x.ContentUrlIdHashSetInPage != null).SelectMany(x => x.ContentUrlIdHashSetInPage!).ToHashSet();

                    // Removes ids that are also linked from internal pages with status 200–299, so
                    // only ids reached solely from redirect pages remain. Example: redirect pages
                    // link {3,7} and a 200 page links {7}, which leaves {3}.
                    redirectUrlListInPage = redirectUrlListInPage?.Except(Project.Pages?.Where(x => x.IsInternal && x is { StatusCode: >= 200 and < 300, ContentUrlIdHashSetInPage: not null }).SelectMany(x => x.ContentUrlIdHashSetInPage!) ?? []).ToHashSet();
                    // A null Pages array leaves the set null, and it becomes empty here; an empty
                    // set makes the exclusion below keep every id.
                    redirectUrlListInPage ??= [];

                    // Emits one entry per original URL id of each internal page, skipping ids in
                    // the redirect-only set. All over an empty set is true, so then nothing is
                    // skipped. Each id is checked against the whole set in turn.
                    result = Project.Pages?.Where(x => x.IsInternal).SelectMany(p => p.UrlOriginalIdArray.Where(w => redirectUrlListInPage.All(a => a != w)).Select(u =>
                    {
                        // The indexer throws for an id missing from UrlDictionary, so every
                        // original URL id held by a page must have been loaded by LoadUrlStorage
                        // first.
                        ProjectUrlModel url = Project.UrlDictionary[u];
                        return new PageInternalModel
                        {
                            Id = p.Id,
                            UrlId = u,
                            UrlOriginal = url.Path,
                            UrlNormalized = p.UrlNormalized,
                            StatusCode = p.StatusCode,
                            ResponseTime = p.ResponseTime,
                            DownloadTime = p.DownloadTime,
                            WhoProhibitsIndexing = p.WhoProhibitsIndexing,
                            Error = p.Error
                        };

                    })).ToList();
                }
            }

            // result is never null at this point. An empty list gives an empty array.
            return result?.ToArray() ?? [];
        }

        /// <summary>
        /// Получить редиректы по фильтру
        /// </summary>
        /// <param name="filter">Фильтр страниц</param>
        /// <returns>Массив редиректов</returns>
        public PageRedirectModel[] GetRedirectsByFilter(FilterPageModel filter)
        {
            // The field is read once into a local for the null and length tests.
            PageRedirectModel[]? redirects = TreeRedirects;
            if (redirects != null && redirects.Length > 0)
            {
                // Only an alert code selects redirects. A filter with just a type, a code absent
                // from the lookup, or no redirects at all returns an empty array.
                if (filter.ContentAlertCode.HasValue)
                {
                    if (_alertService.IdHashSetByCodeDictionary.TryGetValue(filter.ContentAlertCode.Value, out HashSet<int>? idHashSet))
                    {
                        // Redirects are kept when their Id is in the alert id set for the code.
                        return TreeRedirects!.Where(x => idHashSet.Contains(x.Id)).ToArray();
                    }
                }
            }

            return [];
        }


        #region Проект

        /// <summary>
        /// Запустить сканер
        /// </summary>
        /// <param name="client">HTTP-клиент</param>
        /// <param name="webScannerModel">Модель сканера</param> 
        /// <param name="func">Callback функция для проверки и добавления страницы в таблицу</param>
        public async Task RunScanner(HttpClient client, WebScannerModel webScannerModel, Action<WebScannerPageModel, int, int, int, int, int, int, int> func)
        {
            // Page ids and URL ids are separate sequences, taken with Interlocked.Increment on
            // these locals, so workers on several threads never hand out the same id. The first
            // page and the first URL both get 1.
            int globalPageId = 0;
            int globalUrlId = 0;

            SettingModel settings = webScannerModel.Settings;
            // All seven counters are passed, in this order, to every callback invocation so the
            // caller can show progress. They are only ever incremented during the run.
            AtomicCounter pageCount = new();                // Количество страниц (stackBag) всего
            AtomicCounter pageCountExecuted = new();        // Количество уже страниц со статусом обработки (stackBag) всего
            AtomicCounter pageCountInternal = new();        // Количество внутренних URL-адресов
            AtomicCounter pageCountExternal = new();        // Количество внешних URL-адресов
            AtomicCounter pageCountRedirect = new();        // Количество страниц с ошибкой 301/302/307/308
            AtomicCounter pageCountFile = new();            // Количество страниц с типом не HTML, аудио, видео, изображения, шрифты
            AtomicCounter pageCountError = new();           // Количество страниц с ошибкой 4** или 5**

            // Добавление первой страницы в StackBag

            ConcurrentDictionary<int, WebScannerStorageOriginalUrlModel> urlStorage = new();
            // Both storages are shared by all workers. urlStorage maps the hash of an original URL
            // to its record so each distinct original is stored once; the Open Graph storage is
            // handed to the project tool when it reads Open Graph data.
            ConcurrentDictionary<int, WebScannerOpenGraphUrlModel> openGraphUrlStorage = new();

            // The root keeps the full site URL as its original text but is normalized to "/",
            // which is later joined to the site URL to build the request address.
            WebScannerStorageOriginalUrlModel firstOriginalUrlItem = new()
            {
                Id = Interlocked.Increment(ref globalUrlId),
                Original = settings.Website.Url,
                Normalized = "/",
                IsNoFollow = false
            };
            // Keyed by HashOriginal, the same key workers look up when registering links, so a
            // later link with the same original text reuses this record.
            urlStorage.TryAdd(firstOriginalUrlItem.HashOriginal, firstOriginalUrlItem);

            WebScannerPageModel firstPageItem = new()
            {
                Id = Interlocked.Increment(ref globalPageId),
                UrlNormalized = "/",
                IsInternal = true,
            };
            // The URL record and the page point at each other: the record's Page, and the page's
            // UrlOriginals keyed by URL id. Workers keep this two-way link for every new link they
            // register.
            firstOriginalUrlItem.Page = firstPageItem;
            firstPageItem.UrlOriginals.TryAdd(firstOriginalUrlItem.Id, firstOriginalUrlItem);

            // bufferBag holds pages waiting for the dispatcher; it starts with the root page.
            ConcurrentBag<WebScannerPageModel> bufferBag =
            [
                firstPageItem
            ];

            // stackBag is the map of every known page keyed by the hash of its normalized URL.
            // Workers look up pages here before creating new ones, and it becomes
            // webScannerModel.Pages at the end.
            ConcurrentDictionary<int, WebScannerPageModel> stackBag = new();
            stackBag.TryAdd(firstPageItem.HashUrlNormalized, firstPageItem);
            pageCount.Increment();
            pageCountInternal.Increment();

            // Sitemaps named by the robots service are queued as internal pages; if the service
            // gives null, the default /sitemap.xml under the site URL is tried instead.
            HashSet<string>? siteMaps = _robotsService.GetSiteMaps();
            siteMaps ??= [settings.Website.Url + "/sitemap.xml"];
            foreach (string? item in siteMaps)
            {
                try
                {
                    // A relative or malformed entry makes the Uri constructor throw, and the catch
                    // below skips only that entry.
                    Uri itemUri = new(item);

                    // Only the path is kept, so the sitemap is later requested under
                    // settings.Website.Url whatever host the entry named.
                    WebScannerStorageOriginalUrlModel original = new()
                    {
                        Id = Interlocked.Increment(ref globalUrlId),
                        Original = itemUri.AbsolutePath,
                        Normalized = itemUri.AbsolutePath,
                        IsNoFollow = false
                    };
                    urlStorage.TryAdd(original.HashOriginal, original);

                    // The page uses LocalPath, the unescaped form, while the URL record keeps
                    // AbsolutePath; for a path containing %20 the two strings differ.
                    WebScannerPageModel page = new()
                    {
                        Id = Interlocked.Increment(ref globalPageId),
                        UrlNormalized = itemUri.LocalPath,
                        IsInternal = true,
                    };
                    original.Page = page;
                    page.UrlOriginals.TryAdd(original.Id, original);

                    // Added to both collections: bufferBag for processing, stackBag for lookup and
                    // for the final result; both counters rise with it.
                    bufferBag.Add(page);
                    stackBag.TryAdd(page.HashUrlNormalized, page);
                    pageCount.Increment();
                    pageCountInternal.Increment();
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            // Robots rules are computed for the seeded internal pages before any worker starts;
            // pages found later get their rules when a worker registers them.
            RobotsTool robotsTool = new(_robotsService.Robots);
            foreach (KeyValuePair<int, WebScannerPageModel> pair in stackBag)
            {
                if (pair.Value.IsInternal)
                {
                    // WhoDisallow gives a map of agent entries for the path, or null; the
                    // dispatcher later checks whether the configured user agent is among its keys.
                    pair.Value.RobotsRulesProhibitsIndexing = robotsTool.WhoDisallow(pair.Value.UrlNormalized);
                }
            }

            // processingBag holds pages that passed the dispatcher's filters; only workers take
            // from it.
            ConcurrentBag<WebScannerPageModel> processingBag = [];

            // redirectDictionary maps a request path to its redirect step and is shared by all
            // workers, so a path already recorded by any worker ends chain following.
            ConcurrentDictionary<string, WebScannerRedirectItemModel> redirectDictionary = [];

            // Settings are copied into locals once, so workers read fixed values for the whole
            // run.
            int settingAttempts = settings.Scanner.Attempts;
            bool settingFollowRobotsFileRules = settings.Scanner.FollowRobotsFileRules;
            bool settingFollowXRobotsTagRules = settings.Scanner.FollowXRobotsTagRules;
            bool settingFollowMetaRobotsRules = settings.Scanner.FollowMetaRobotsRules;
            string? settingRobotsUserAgent = settings.Scanner.RobotsUserAgent;

            LicenseResponseModel? license = await _licenseService.CheckLicense();
            // A successful license check gives maxCount 0, meaning no page limit; any other
            // result, including null, gives 300, which turns the limit on in the dispatcher.
            int maxCount = license is { Status: LicenseResponseStatus.Success } ? 0 : 300;
            // Counts the pages let through while the limit is on.
            AtomicCounter currentCount = new();

            using CancellationTokenSource cts = new();
            // The token is cancelled by the dispatcher when the scanner state leaves Started;
            // every worker loop and each HTTP call receives it.
            CancellationToken cancellationToken = cts.Token;

            string[]? externalDomains = null;

            bool useWhiteListExternalDomains = settings.Scanner.UseWhiteListExternalDomains;
            if (settings.Scanner.UseWhiteListExternalDomains)
            {
                // Only enabled entries are kept.
                externalDomains = settings.Scanner.WhiteListExternalDomains.Where(x => x.IsEnable).Select(x => "://" + x.Domain).ToArray();
            }

            bool useBlackListExternalDomains = settings.Scanner.UseBlackListExternalDomains;
            if (settings.Scanner.UseBlackListExternalDomains)
            {
                externalDomains = settings.Scanner.BlackListExternalDomains.Where(x => x.IsEnable).Select(x => "://" + x.Domain).ToArray();
            }

            // Выход из программы,если все потоки выполнили исчерпали свои ресурсы
            bool isScanFinished = false;
            // One idle flag per worker, indexed by worker number; the dispatcher ends the scan
            // only when all flags are true and both bags are empty.
            bool[] workerIdleFlags = new bool[settings.Scanner.TaskQuantity];

            // Параллельная задача - для контроля парсинга
            Task.Run(() =>
            {
                // The dispatcher task is not awaited. It runs beside the workers and works with
                // them only through the bags, the idle flags, the token and isScanFinished.
                try
                {
                    // The outer loop repeats without waiting, polling the bags until cancellation
                    // or the idle test ends it.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // Завершение задачи
                        if (AppState.ScannerState != ScannerStateStatus.Started)
                        {
                            // Any scanner state other than Started cancels the shared token, which
                            // ends this loop, the worker loops and pending requests.
                            cts.Cancel();
                        }

                        // Each buffered page is either reported to the callback and dropped, or
                        // moved to processingBag for the workers.
                        while (bufferBag.TryTake(out WebScannerPageModel? page) && !cancellationToken.IsCancellationRequested)
                        {

                            // Domain lists apply only to external pages; internal pages go
                            // straight to the limit and robots checks.
                            if (!page.IsInternal)
                            {
                                // White list: an external page whose URL contains a listed domain
                                // goes on to processing; any other is reported without a request.
                                if (useWhiteListExternalDomains && externalDomains != null)
                                {
                                    if (externalDomains.Any(x => page.UrlNormalized.Contains(x, StringComparison.InvariantCultureIgnoreCase)))
                                    {
                                        // Проверять URL-адреса с вхождениями доменов, что в списке
                                    }
                                    else
                                    {
                                        // Pages skipped here are reported without a status, and
                                        // pageCountExecuted is not raised for them.
                                        func(page, pageCount.Value, pageCountExecuted.Value, pageCountInternal.Value, pageCountExternal.Value, pageCountRedirect.Value, pageCountFile.Value, pageCountError.Value);
                                        continue;
                                    }
                                }
                                else if (useBlackListExternalDomains && externalDomains != null && externalDomains.Any(x => page.UrlNormalized.Contains(x, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    // Black list: an external page that matches a listed domain is
                                    // reported and never requested.
                                    func(page, pageCount.Value, pageCountExecuted.Value, pageCountInternal.Value, pageCountExternal.Value, pageCountRedirect.Value, pageCountFile.Value, pageCountError.Value);
                                    continue;
                                }
                            }

                            // With the limit on, the first 300 pages that pass the domain checks
                            // are let through and later ones are only reported. The count also
                            // includes pages that the robots check below then rejects.
                            if (maxCount > 0)
                            {
                                // Ограничение
                                if (currentCount.Value >= 300)
                                {
                                    func(page, pageCount.Value, pageCountExecuted.Value, pageCountInternal.Value, pageCountExternal.Value, pageCountRedirect.Value, pageCountFile.Value, pageCountError.Value);
                                    continue;
                                }
                                currentCount.Increment();
                            }

                            // The robots check needs the option on, a configured user agent and
                            // rules found for the page; if any of these is missing the page is
                            // processed.
                            if (settingFollowRobotsFileRules && settingRobotsUserAgent != null && page is { IsInternal: true, RobotsRulesProhibitsIndexing: not null })
                            {
                                // Если хост есть в robots.txt
                                if (!page.RobotsRulesProhibitsIndexing.ContainsKey(settingRobotsUserAgent))
                                {
                                    // Rules exist for the path but none for the configured agent,
                                    // so the page is allowed.
                                    processingBag.Add(page);
                                }
                                else
                                {
                                    // Не добавлять в storage
                                    func(page, pageCount.Value, pageCountExecuted.Value, pageCountInternal.Value, pageCountExternal.Value, pageCountRedirect.Value, pageCountFile.Value, pageCountError.Value);
                                    continue;
                                }
                            }
                            else
                            {
                                processingBag.Add(page);
                            }
                        }

                        // The scan can end only when both bags are empty and every worker has set
                        // its idle flag. A worker still fetching keeps its flag false, and links
                        // it adds refill bufferBag.
                        if (processingBag.IsEmpty && bufferBag.IsEmpty)
                        {
                            if (workerIdleFlags.All(x => x))
                            {
                                // Workers read this flag after draining their bag and then leave
                                // their loops.
                                isScanFinished = true;
                                break;
                            }
                        }

                    }
                }
                catch (Exception) { /* ignore */ }
                // Whether the loop ends by cancellation, by the idle test, or by an exception,
                // isScanFinished is set so that the workers leave.
                isScanFinished = true;

            });

            // Results are copied into webScannerModel only after all workers finish; an exception
            // reaching the catch returns without filling it, and the bags are cleared either way.
            try
            {
                // Read once and shared by all workers as the set of extra file kinds whose bodies
                // are downloaded.
                HashSet<SettingScannerCheckFile> settingsScannerAdditionallyCheckFiles = settings.Scanner.AdditionallyCheckFiles;
                // Starts settings.Scanner.TaskQuantity workers, each with its index, which is used
                // only for its slot in workerIdleFlags. A quantity of zero starts no worker, and
                // WhenAll then completes at once.
                await Task.WhenAll(Enumerable.Range(0, settings.Scanner.TaskQuantity).Select(workerIndex => Task.Run(async () =>
                {
                    try
                    {
                        // Each worker makes its own parser, tools and stopwatch. The parser holds
                        // the last loaded document between calls, so sharing it across workers
                        // would mix pages.
                        HtmlParser htmlParser = new();
                        HashTool hashTool = new();
                        ProjectTool projectTool = new(htmlParser, settings, hashTool);
                        RobotsTool robotsTool = new(_robotsService.Robots);
                        Stopwatch taskStopwatch = new();


                        // Like the dispatcher, this loop polls without waiting until the token is
                        // cancelled or isScanFinished is seen.
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            // Before taking work the flag records whether both bags look empty;
                            // this is what the dispatcher's idle test reads.
                            workerIdleFlags[workerIndex] = processingBag.IsEmpty && bufferBag.IsEmpty;
                            while (processingBag.TryTake(out WebScannerPageModel? page) && !cancellationToken.IsCancellationRequested)
                            {
                                // Marked busy while handling a page, so the dispatcher cannot end
                                // the scan in the middle of one.
                                workerIdleFlags[workerIndex] = false;

                                try
                                {
                                    // Буфер для хранения страниц для добавления в storage с Canonical ссылкой
                                    string? html = null;

                                    // Internal pages hold a path and get the site URL prefixed;
                                    // external pages already start with http and are used as they
                                    // are. Example: "/about" becomes the site URL followed by
                                    // "/about".
                                    string href = page.UrlNormalized.StartsWith("http") ? page.UrlNormalized : settings.Website.Url + page.UrlNormalized;
                                    // The stopwatch is restarted for each page and each redirect
                                    // step, so each timing covers one request.
                                    taskStopwatch.Restart();
                                    using HttpResponseMessage? httpResponseMessage = await client.GetByAttemptAsync(href, settingAttempts, cancellationToken);

                                    // Ошибка сервера
                                    if (httpResponseMessage == null)
                                    {
                                        // 600 is the status used for a request that produced no
                                        // response after all attempts. The page then counts as an
                                        // error.
                                        page.StatusCode = 600;
                                        pageCountError.Increment();
                                    }
                                    else
                                    {
                                        // Время загрузки страницы
                                        taskStopwatch.Stop();
                                        // ResponseTime is the time until GetByAttemptAsync
                                        // returned, including every attempt, in milliseconds; body
                                        // download time is measured separately.
                                        page.ResponseTime = taskStopwatch.ElapsedMilliseconds;
                                        page.StatusCode = (int)httpResponseMessage.StatusCode;
                                        // MediaType holds the type without parameters such as
                                        // charset, so the comparisons below can use plain strings
                                        // like text/html.
                                        page.ContentType = httpResponseMessage.Content.Headers.ContentType?.MediaType;
                                        page.ContentLength = httpResponseMessage.Content.Headers.ContentLength;
                                        page.LastModified = httpResponseMessage.Content.Headers.LastModified;

                                        // X-Robots-Tag is read only for internal pages.
                                        if (page.IsInternal && httpResponseMessage.Headers.TryGetValues("X-Robots-Tag", out var values))
                                        {
                                            // Header values are split on commas, trimmed and
                                            // lowercased, so "NoIndex, nofollow" gives {noindex,
                                            // nofollow} and counts as prohibiting indexing.
                                            HashSet<string> xRobotsTagValues = values.SelectMany(x => x.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).Select(x => x.ToLower()).ToHashSet();
                                            page.IsXRobotsTagProhibitsIndexing = xRobotsTagValues.Contains("noindex") || xRobotsTagValues.Contains("none");

                                            // With the setting on, such a page is reported at once
                                            // and skipped: no content, links or redirect handling,
                                            // and pageCountExecuted is not raised.
                                            if (settingFollowXRobotsTagRules && page.IsXRobotsTagProhibitsIndexing)
                                            {
                                                func(page, pageCount.Value, pageCountExecuted.Value, pageCountInternal.Value, pageCountExternal.Value, pageCountRedirect.Value, pageCountFile.Value, pageCountError.Value);
                                                continue;
                                            }
                                        }

                                        // 301, 302, 307, 308
                                        if (page.StatusCode is 301 or 302 or 307 or 308)
                                        {
                                            // Counted as a redirect even when no Location header
                                            // follows.
                                            pageCountRedirect.Increment();

                                            // Редирект
                                            if (httpResponseMessage.Headers.Location != null)
                                            {
                                                try
                                                {
                                                    // Location is resolved against the requested
                                                    // address, so a relative header such as /new becomes
                                                    // absolute before GetCustomAbsolutePath gives the
                                                    // stored form.
                                                    if (Uri.TryCreate(new Uri(href), httpResponseMessage.Headers.Location, out Uri? locationUri))
                                                    {
                                                        // The first step is keyed by the full requested
                                                        // href, while later steps use the stored location
                                                        // form as their path.
                                                        WebScannerRedirectItemModel current = new()
                                                        {
                                                            Path = href,
                                                            Location = locationUri.GetCustomAbsolutePath(),
                                                            StatusCode = page.StatusCode
                                                        };

                                                        // Follows the chain one hop per pass. TryAdd fails
                                                        // for a path already recorded by any worker, which
                                                        // ends the loop and also stops cycles: for A to B to
                                                        // A, A is fetched again but not added, so the loop
                                                        // ends. A step without Location also ends it.
                                                        while (redirectDictionary.TryAdd(current.Path, current) && current.Location != null)
                                                        {
                                                            string nextPath = current.Location;
                                                            current = new WebScannerRedirectItemModel { Path = nextPath };

                                                            taskStopwatch.Restart();
                                                            using HttpResponseMessage? resp = await client.GetByAttemptAsync(current.Path, settingAttempts, cancellationToken);

                                                            // При любой ошибке устанавливаем код 600
                                                            taskStopwatch.Stop();
                                                            // No response after all attempts records 600 for the
                                                            // step, as for pages.
                                                            current.StatusCode = resp == null ? 600 : (int)resp.StatusCode;
                                                            current.ResponseTime = taskStopwatch.ElapsedMilliseconds;

                                                            // If building a Uri from the step path throws, the
                                                            // catch below ends chain following for this page.
                                                            if (resp != null && resp.Headers.Location != null && Uri.TryCreate(new Uri(current.Path), resp.Headers.Location, out Uri? locationValueCurrent))
                                                            {
                                                                current.Location = locationValueCurrent.GetCustomAbsolutePath();
                                                            }

                                                            // Конечная внутренняя страница цепочки редиректов - добавить ссылку на неё
                                                            if (current.StatusCode is not (301 or 302 or 307 or 308) && current.Path.StartsWith(settings.Website.Url))
                                                            {
                                                                // A non-redirect step under the site URL becomes a
                                                                // synthetic anchor in html, so the chain's final
                                                                // target is registered below as a link like any
                                                                // other.
                                                                html = $"<a href='{current.Path}'></a>";
                                                            }
                                                        }
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // ignore
                                                }
                                            }
                                        }

                                        // Получение контента страниц (необходим для HTML и XML) и их скачивания
                                        if (page is { StatusCode: 200 or 301 or 302 or 307 or 308 })
                                        {
                                            // Only 200 and redirect responses reach content
                                            // handling; other 2xx codes such as 204 skip it and
                                            // are not counted as errors either.
                                            try
                                            {
                                                // Only internal HTML with a status below 300 has its
                                                // body read; a redirect keeps the synthetic anchor
                                                // set above.
                                                if (page is { ContentType: "text/html", IsInternal: true, StatusCode: < 300 })
                                                {
                                                    // Если тип страницы - html

                                                    // Получение содержимого
                                                    (string, long, long?) result = await projectTool.TryGetContent(httpResponseMessage, taskStopwatch);
                                                    // TryGetContent gives the body text, its length and
                                                    // the download time, which replace the header
                                                    // values.
                                                    html = result.Item1;
                                                    page.ContentLength = result.Item2;
                                                    page.DownloadTime = result.Item3;
                                                }
                                                else if (page.ContentType is "text/xml" or "application/xml")
                                                {
                                                    // Если тип страницы - XML

                                                    // Получение содержимого
                                                    (string, long, long?) result = await projectTool.TryGetContent(httpResponseMessage, taskStopwatch);
                                                    // XML bodies are read for internal and external
                                                    // pages alike, and for redirect statuses too.
                                                    string content = result.Item1;
                                                    page.ContentLength = result.Item2;
                                                    page.DownloadTime = result.Item3;

                                                    // Парсинг XML

                                                    htmlParser.LoadHtml(content);

                                                    // Gets the text inside every loc element, which in a
                                                    // sitemap or sitemap index is a URL.
                                                    var locElements = htmlParser.FindHtmlElements("loc", new HtmlParserSearchOptions(HtmlParserWhatGet.GetOnlyContent));

                                                    // XML without loc elements keeps its content type
                                                    // and produces no html, so it adds no links.
                                                    if (locElements != null && locElements.Count > 0)
                                                    {
                                                        // Определяем тип: индекс или обычный sitemap
                                                        var sitemapIndex = htmlParser.FindHtmlElement("sitemapindex");
                                                        // A sitemapindex element marks an index of sitemaps;
                                                        // the new content type replaces the XML one for
                                                        // every later step.
                                                        page.ContentType = sitemapIndex != null ? "text/sitemapindex" : "text/sitemap";

                                                        // Формируем ссылки
                                                        var sb = new StringBuilder();
                                                        foreach (var loc in locElements)
                                                        {
                                                            sb.AppendLine($"<a href='{loc.Content}'></a>");
                                                        }

                                                        html = sb.ToString();
                                                    }
                                                }

                                                // Получение контента страниц (необходим для css и js) и их скачивания
                                                if (page.StatusCode == 200 && ((settingsScannerAdditionallyCheckFiles.Contains(SettingScannerCheckFile.Css) && page.ContentType == "text/css") || (settingsScannerAdditionallyCheckFiles.Contains(SettingScannerCheckFile.JavaScript) && page.ContentType is "text/javascript" or "application/javascript")))
                                                {
                                                    // CSS and JavaScript bodies are read only with
                                                    // status 200 and the matching option in
                                                    // AdditionallyCheckFiles; a cancellation here marks
                                                    // the page 504 and clears html.
                                                    try
                                                    {
                                                        // Получение содержимого
                                                        (string, long, long?) result = await projectTool.TryGetContent(httpResponseMessage, taskStopwatch);
                                                        html = result.Item1;
                                                        page.ContentLength = result.Item2;
                                                        page.DownloadTime = result.Item3;
                                                    }
                                                    catch (OperationCanceledException)
                                                    {
                                                        // Истекло время ожидания
                                                        page.StatusCode = 504;
                                                        html = null;
                                                        pageCountError.Increment();
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                // Истекло время ожидания
                                                page.StatusCode = 504;
                                                // Any failure while reading content above, not only
                                                // a timeout, is recorded as 504, clears html so no
                                                // links are parsed, and counts as an error.
                                                html = null;
                                                pageCountError.Increment();
                                            }

                                            // Количество файлов
                                            if (page is { StatusCode: 200 }
                                                && !(page.ContentType == "text/html" ||
                                                  page.ContentType == "application/xml" ||
                                                  page.ContentType == "text/xml"))
                                            {
                                                // Any 200 response that is not HTML or plain XML
                                                // counts as a file, including CSS, scripts, images
                                                // and external resources.
                                                pageCountFile.Increment();
                                            }

                                            // Пытаемся считать размер файла, если ресурс является изображением.
                                            if (page.ContentType?.StartsWith("image") == true)
                                            {
                                                (long, long?) result = await projectTool.TryGetContentLength(httpResponseMessage, taskStopwatch);
                                                // For images only the length and download time are
                                                // read; the body is not parsed.
                                                page.ContentLength = result.Item1;
                                                page.DownloadTime = result.Item2;
                                            }

                                            // У редиректов размер и время загрузки не учитываются
                                            if (page is { StatusCode: 301 or 302 or 307 or 308 })
                                            {
                                                // Clears values that headers or an XML read may have
                                                // set for redirect responses.
                                                page.ContentLength = null;
                                                page.DownloadTime = null;
                                            }

                                            // Если получен контент
                                            if (!string.IsNullOrWhiteSpace(html))
                                            {
                                                // From here on there is content: a fresh content
                                                // model collects raw HTML, meta tags, canonical,
                                                // Open Graph data and links.
                                                page.Content = new WebScannerPageContentModel();

                                                // SEO данные, заполняется ниже
                                                string? head = null;
                                                List<HtmlElement>? metaTags = null;

                                                // Сохранение чистого HTML
                                                htmlParser.LoadHtml(html);

                                                // For internal HTML, cleaning happens before HtmlRaw
                                                // is taken and tag contents are removed after, so
                                                // HtmlRaw still holds script and style text.
                                                if (page != null && page.IsInternal && page.ContentType == "text/html")
                                                {
                                                    htmlParser.CleanAndFixHtml();
                                                    // HtmlRaw is decoded, newlines become spaces and
                                                    // runs of two or more whitespace characters shrink
                                                    // to one space; "a\n\n  b" becomes "a b".
                                                    page.Content.HtmlRaw = RegexManySpaces().Replace(WebUtility.HtmlDecode(htmlParser.GetHtml()).Replace("\n", " "), " ").Trim();
                                                    // Content of these elements is removed from the
                                                    // parser's document, so later searches on that
                                                    // document skip scripts, styles, forms and media.
                                                    htmlParser.RemoveContentInHtmlElements(["script", "style", "svg", "pre", "form", "noscript", "video", "audio"]);

                                                    // Парсинг метатегов
                                                    HtmlElement? htmlHead = htmlParser.FindHtmlElement(page.Content.HtmlRaw, "head", new HtmlParserSearchOptions(HtmlParserWhatGet.GetOnlyContent));
                                                    // Without a head, head stays null, so canonical and
                                                    // Open Graph parsing are skipped and links are taken
                                                    // by the else branch further down.
                                                    if (htmlHead?.Content != null)
                                                    {
                                                        head = htmlHead.Content;
                                                        metaTags = htmlParser.FindHtmlElements(head, "meta", new HtmlParserSearchOptions(HtmlParserWhatGet.GetOnlyAttributes));
                                                        if (metaTags != null)
                                                        {
                                                            page.Content.MetaTags = metaTags.ToArray();

                                                            // Only the first meta tag whose name attribute
                                                            // equals robots is read.
                                                            HtmlElement? metaRobotsHtmlElement = metaTags.FirstOrDefault(x => x.GetAttribute("name") == "robots");

                                                            // Получаем содержимое мета-тегов
                                                            HashSet<string>? metaRobotsValues = metaRobotsHtmlElement?.GetAttribute("content")?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(x => x.ToLower()).ToHashSet();
                                                            // Same rule as for the header: noindex or none in
                                                            // the comma list, compared after lowercasing.
                                                            page.IsMetaTagProhibitsIndexing = metaRobotsValues is { } && (metaRobotsValues.Contains("noindex") || metaRobotsValues.Contains("none"));

                                                            // Запрет возникает только для страниц, на которых тег встречается
                                                            if (settingFollowMetaRobotsRules && page.IsMetaTagProhibitsIndexing)
                                                            {
                                                                // With the setting on, content is dropped and status
                                                                // and download time are set to 0 before reporting;
                                                                // the page then skips links and pageCountExecuted,
                                                                // as in the header case.
                                                                page.Content = null;
                                                                page.StatusCode = 0;
                                                                page.DownloadTime = 0;

                                                                func(page, pageCount.Value, pageCountExecuted.Value, pageCountInternal.Value, pageCountExternal.Value, pageCountRedirect.Value, pageCountFile.Value, pageCountError.Value);
                                                                continue;
                                                            }
                                                        }
                                                    }
                                                }
                                                else if ((settingsScannerAdditionallyCheckFiles.Contains(SettingScannerCheckFile.Css) && page.ContentType == "text/css") || (settingsScannerAdditionallyCheckFiles.Contains(SettingScannerCheckFile.JavaScript) && page.ContentType is "text/javascript" or "application/javascript"))
                                                {
                                                    // CSS and script text is stored as read, without
                                                    // cleaning or whitespace folding.
                                                    page.Content.HtmlRaw = html;
                                                }


                                                // Both are per page and set back to null at the end
                                                // of this block.
                                                List<WebScannerPageUrlModel>? linkList = null;
                                                WebScannerPageCanonicalModel? canonical = null;

                                                // Обработка страницы проекта
                                                if (page != null && page.StatusCode == 200 && page.ContentType == "text/html")
                                                {
                                                    // Head text and meta tags are passed to
                                                    // SetContentData; either can be null when the page
                                                    // had no head.
                                                    projectTool.SetContentData(page, head, metaTags);
                                                }

                                                // Парсинг Canonical из ссылок
                                                if (head != null && page is { StatusCode: 200, ContentType: "text/html" })
                                                {
                                                    HtmlParserSearchOptions searchOption = new(HtmlParserWhatGet.GetOnlyAttributes);

                                                    // Canonical candidates are link elements in head
                                                    // whose rel attribute equals canonical.
                                                    HtmlElement[]? linkElements = htmlParser.FindHtmlElements(head, "link", searchOption)?.Where(x => x.GetAttribute("rel") == "canonical").ToArray();

                                                    if (linkElements != null && linkElements.Length > 0)
                                                    {
                                                        // Если у страницы больше одного Canonical, то ошибка
                                                        if (linkElements.Length > 1)
                                                        {
                                                            // Two or more canonical links record the TooMuch
                                                            // error without a URL, and none of them is followed.
                                                            canonical = new()
                                                            {
                                                                Error = ProjectPageCanonicalErrorEnum.TooMuch
                                                            };
                                                            page.Content.Canonical = canonical;
                                                        }
                                                        else
                                                        {
                                                            // An empty or whitespace href records no canonical
                                                            // at all, not an error.
                                                            string? linkElementValue = linkElements[0].GetAttribute("href");

                                                            if (!string.IsNullOrWhiteSpace(linkElementValue))
                                                            {
                                                                canonical = new()
                                                                {
                                                                    Url = linkElementValue,
                                                                };

                                                                // Если ссылка не абсолютная - ошибка
                                                                if (!linkElementValue.StartsWith("http"))
                                                                {
                                                                    canonical.Error = ProjectPageCanonicalErrorEnum.NotAbsolute;
                                                                }
                                                                // Если ссылка не содержит домен - ошибка
                                                                else if (linkElementValue.IndexOf("://" + settings.Website.Domain, StringComparison.InvariantCultureIgnoreCase) == -1)
                                                                {
                                                                    canonical.Error = ProjectPageCanonicalErrorEnum.AnotherResource;
                                                                }
                                                                // Если ссылка содержит параметры запроса - ошибка
                                                                else if (linkElementValue.Contains('?'))
                                                                {
                                                                    canonical.Error = ProjectPageCanonicalErrorEnum.ContainsRequestParameters;
                                                                }
                                                                // Если ссылка содержит хэш - ошибка
                                                                else if (linkElementValue.Contains('#'))
                                                                {
                                                                    canonical.Error = ProjectPageCanonicalErrorEnum.ContainsHash;
                                                                }
                                                                else
                                                                {
                                                                    // Добавление ссылок в список ссылок
                                                                    htmlParser.Add($"<a href='{linkElementValue}'></a>");
                                                                }

                                                                // An error-free canonical was also appended to the
                                                                // parser's document as an anchor, so the extraction
                                                                // below finds it and queues it like any other link.
                                                                page.Content.Canonical = canonical;
                                                            }
                                                        }
                                                    }

                                                    // Парсинг ссылок со страницы
                                                    linkList = projectTool.GetLinkListFromPage(page);

                                                    // Open Graph data is read through the shared Open
                                                    // Graph storage, and the tool receives the HTTP
                                                    // client and this worker's hash tool.
                                                    if (metaTags is { Count: > 0 })
                                                    {
                                                        // Парсинг страниц Open Graph
                                                        page.Content.OpenGraph = await projectTool.GetOpenGraphFromContent(openGraphUrlStorage, metaTags, client, hashTool);
                                                    }
                                                }
                                                else if (page.ContentType is not ("text/css" or "text/javascript" or "application/javascript"))
                                                {
                                                    // Non-HTML content, such as sitemap anchors or a
                                                    // redirect anchor, and HTML without a head get links
                                                    // here; CSS and scripts are never scanned for links.
                                                    linkList = projectTool.GetLinkListFromPage(page);
                                                }

                                                // Если на странице есть ссылки
                                                if (linkList is { Count: > 0 })
                                                {
                                                    // First pass: each link is resolved to a URL record,
                                                    // reusing an existing one or creating it.
                                                    // originalUrlsInPage, keyed by URL id, ends as the
                                                    // page's distinct URLs; linksWithNewOriginal lists
                                                    // only the links whose record this worker created.
                                                    Dictionary<int, WebScannerStorageOriginalUrlModel> originalUrlsInPage = [];
                                                    List<WebScannerPageUrlModel> linksWithNewOriginal = [];
                                                    foreach (WebScannerPageUrlModel link in linkList)
                                                    {
                                                        // Retry loop for a race between workers: if TryAdd
                                                        // loses because another worker stored the same hash
                                                        // meanwhile, the next pass finds that record. A URL
                                                        // id is still taken for the lost record, so ids can
                                                        // have gaps.
                                                        while (true)
                                                        {
                                                            if (urlStorage.TryGetValue(link.HashOriginal, out WebScannerStorageOriginalUrlModel? originalUrlStorageItem))
                                                            {
                                                                originalUrlsInPage.TryAdd(originalUrlStorageItem.Id, originalUrlStorageItem);
                                                                break;
                                                            }

                                                            WebScannerStorageOriginalUrlModel original = new()
                                                            {
                                                                Id = Interlocked.Increment(ref globalUrlId),
                                                                Original = link.Original,
                                                                Normalized = link.Normalized,
                                                                IsNoFollow = link.IsNoFollow
                                                            };

                                                            if (urlStorage.TryAdd(original.HashOriginal, original))
                                                            {
                                                                originalUrlsInPage.TryAdd(original.Id, original);
                                                                linksWithNewOriginal.Add(link);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // Stored as the page's outgoing URL set, including
                                                    // URLs that were already known before this page.
                                                    page.Content.OriginalUrlListInPage = originalUrlsInPage;

                                                    // Запись ссылки в страницу
                                                    foreach (WebScannerPageUrlModel link in linksWithNewOriginal)
                                                    {
                                                        // Second pass: only links new to urlStorage are
                                                        // attached to pages, so a known link keeps the page
                                                        // it got when it was first stored.
                                                        if (urlStorage.TryGetValue(link.HashOriginal, out WebScannerStorageOriginalUrlModel? originalUrlStorageItem))
                                                        {
                                                            // Pages are looked up by normalized hash, so
                                                            // different originals that normalize the same share
                                                            // one page and gather in its UrlOriginals.
                                                            if (stackBag.TryGetValue(link.HashNormalized, out WebScannerPageModel? pageSearch))
                                                            {
                                                                // Добавление Id URL-адреса на страницу
                                                                pageSearch.UrlOriginals.TryAdd(originalUrlStorageItem.Id, originalUrlStorageItem);

                                                                // Ссылка на страницу
                                                                link.Page = pageSearch;
                                                                originalUrlStorageItem.Page = pageSearch;
                                                            }
                                                            else
                                                            {
                                                                // An unknown normalized URL makes a new page, which
                                                                // is counted and put in bufferBag for the
                                                                // dispatcher.
                                                                WebScannerPageModel newPageModel = new()
                                                                {
                                                                    Id = Interlocked.Increment(ref globalPageId),
                                                                    UrlNormalized = link.Normalized,
                                                                    IsInternal = link.IsInternal,
                                                                    // Если страница внутренняя - проверить хост на наличие запрещения обхода страницы в robots.txt
                                                                };

                                                                if (newPageModel.IsInternal)
                                                                {
                                                                    // Robots rules for a new internal page come from
                                                                    // this worker's own robots tool.
                                                                    newPageModel.RobotsRulesProhibitsIndexing = robotsTool?.WhoDisallow(link.Normalized);
                                                                }

                                                                // Добавление Id URL-адреса на страницу
                                                                newPageModel.UrlOriginals.TryAdd(originalUrlStorageItem.Id, originalUrlStorageItem);

                                                                // Ссылка на страницу
                                                                link.Page = newPageModel;
                                                                originalUrlStorageItem.Page = newPageModel;

                                                                if (newPageModel.IsInternal)
                                                                {
                                                                    pageCountInternal.Increment();
                                                                }
                                                                else
                                                                {
                                                                    pageCountExternal.Increment();
                                                                }

                                                                pageCount.Increment();

                                                                bufferBag.Add(newPageModel);
                                                                stackBag.TryAdd(newPageModel.HashUrlNormalized, newPageModel);
                                                            }
                                                        }
                                                    }
                                                }

                                                // Канонизация ссылки
                                                if (canonical != null)
                                                {
                                                    // Only an error-free canonical is matched to a page.
                                                    if (!canonical.Error.HasValue)
                                                    {
                                                        try
                                                        {
                                                            Uri canonicalUri = new(canonical.Url);
                                                            // A canonical on the site's own host and scheme is
                                                            // hashed by path and query, any other by
                                                            // GetCustomAbsolutePath; it is linked only if
                                                            // stackBag already holds a page with that hash at
                                                            // this moment.
                                                            int canonicalHash = hashTool.GetHashCode(canonicalUri.Host == settings.Website.Domain && canonicalUri.Scheme == settings.Website.Protocol
                                                              ? canonicalUri.PathAndQuery
                                                              : canonicalUri.GetCustomAbsolutePath());

                                                            if (stackBag.TryGetValue(canonicalHash, out WebScannerPageModel? webScannerPageModel))
                                                            {
                                                                canonical.Page = webScannerPageModel;
                                                            }
                                                        }
                                                        catch (Exception)
                                                        {
                                                            // Ошибка в Uri
                                                        }
                                                    }
                                                }

                                                linkList = null;
                                                canonical = null;

                                            }
                                        }
                                        else if (page.StatusCode >= 400)
                                        {
                                            // Statuses of 400 and above count as errors; other 2xx
                                            // and 3xx codes not handled above count as neither.
                                            pageCountError.Increment();
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // A page that fails outside the inner handlers is still counted
                                    // and reported below, and the worker goes on with the next one.
                                }

                                // Reached for every page handled here, including failed ones;
                                // pages that left through continue above are not counted.
                                pageCountExecuted.Increment();

                                // Reports the finished page with counter snapshots; the callback
                                // is called from several worker threads at once.
                                func(page, pageCount.Value, pageCountExecuted.Value, pageCountInternal.Value, pageCountExternal.Value, pageCountRedirect.Value, pageCountFile.Value, pageCountError.Value);
                            }

                            workerIdleFlags[workerIndex] = processingBag.IsEmpty && bufferBag.IsEmpty;
                            // Workers leave only after the dispatcher sets isScanFinished. Before
                            // that, an idle worker keeps polling in a busy loop.
                            if (isScanFinished)
                            {
                                break;
                            }
                        }

                        // The worker drops its local references on the way out.
                        htmlParser = null;
                        hashTool = null;
                        projectTool = null;
                        robotsTool = null;
                        taskStopwatch = null;
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                })));

                // After all workers end, the collected pages, redirects and URL storage are handed
                // to the model; the URL storage is rekeyed from hash to URL id.
                webScannerModel.Pages = stackBag.Values.ToArray();
                webScannerModel.RedirectDictionary = redirectDictionary;
                webScannerModel.UrlStorage = urlStorage.ToFrozenDictionary(x => x.Value.Id, x => x.Value);
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Освобождаем ресурсы
                processingBag.Clear();
                // The finally runs after the copies above, so the model keeps its page array and
                // frozen dictionary while the working bags are emptied.
                bufferBag.Clear();
                stackBag.Clear();
            }
        }
        #endregion

        #region Работа с базой данных
        /// <summary>
        /// Builds Project.Pages from the project database: related tables are first grouped by page
        /// id into dictionaries, then joined to each page row by lookup.
        /// </summary>
        public async Task LoadPages()
        {
            try
            {
                // The database context comes from the factory for the current settings id.
                await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async db =>
                {

                    // Массив ID URL-адресов в страницах
                    Dictionary<int, int[]>? dictionaryUrlArrayOriginal = await db.UrlsOriginal
                        .AsNoTracking()
                        .GroupBy(x => x.PageId)
                        .ToDictionaryAsync(
                            g => g.Key,
                            g => g.Select(x => x.UrlId).ToArray()
                        );

                    // With no original URL rows at all, nothing else is loaded and Project.Pages
                    // keeps its previous value.
                    if (dictionaryUrlArrayOriginal is { Count: > 0 })
                    {

                        // Массив ID URL-адресов в страницах
                        // Нужны для исключения ID, что ссылаются на страницы с кодами 200 - 299
                        Dictionary<int, HashSet<int>>? dictionaryUrlHashSetInPage = await db.UrlsInPage
                            .AsNoTracking()
                            .GroupBy(x => x.PageId)
                            .ToDictionaryAsync(
                                g => g.Key,
                                g => g.Select(x => x.UrlId).ToHashSet()
                            );

                        // Загрузка Robots и SiteMaps для страниц
                        Dictionary<int, Dictionary<string, string>>? robots = await db.Robots.GroupBy(x => x.PageId).ToDictionaryAsync(x => x.Key, x => x.Select(s => new KeyValuePair<string, string>(s.Agent, s.Rule)).ToDictionary());

                        // Every page row is loaded and then mapped. A null Url is shown as "---",
                        // and a page without rows in a related table gets an empty array or set,
                        // or null robots rules.
                        Project.Pages = (await db.Pages.ToArrayAsync()).Select(x => new ProjectPageModel
                        {
                            Id = x.Id,
                            UrlOriginalIdArray = dictionaryUrlArrayOriginal.TryGetValue(x.Id, out int[]? arrayId) ? arrayId : [],
                            UrlNormalized = x.Url ?? "---",
                            IsInternal = x.IsInternal,
                            StatusCode = x.StatusCode,
                            LastModified = x.LastModified,
                            ContentLength = x.ContentLength,
                            ResponseTime = x.ResponseTime,
                            DownloadTime = x.DownloadTime,
                            ContentType = x.ContentType,
                            Attempts = x.Attempts,
                            Error = x.Error,
                            RobotsRulesProhibitsIndexing = robots.TryGetValue(x.Id, out Dictionary<string, string>? value) ? value : null,
                            IsXRobotsTagProhibitsIndexing = x.IsXRobotsTagProhibitsIndexing,
                            IsMetaTagProhibitsIndexing = x.IsMetaTagProhibitsIndexing,
                            ContentUrlIdHashSetInPage = dictionaryUrlHashSetInPage.TryGetValue(x.Id, out HashSet<int>? valueHashSet) ? valueHashSet : []
                        }).ToArray();

                        // ContentSelective

                        Dictionary<int, ContentSelective> contentSelectiveDictionary = await db.ContentSelective.ToDictionaryAsync(x => x.PageId);
                        // Selected content (title, description, canonical, H1) is copied onto
                        // pages that have a row; ToDictionaryAsync throws on two rows with the
                        // same page id, which ends in the generic error below.
                        foreach (ProjectPageModel page in Project.Pages)
                        {
                            if (contentSelectiveDictionary.TryGetValue(page.Id, out ContentSelective? contentSelective))
                            {
                                page.ContentTitle = contentSelective.Title;
                                page.ContentMetaDescription = contentSelective.Description;
                                page.ContentMetaCanonical = contentSelective.CanonicalUrl;
                                page.ContentTagH1 = contentSelective.H1;
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
                // Any failure becomes one exception with a fixed message; the caught exception is
                // not attached to it.
                throw new Exception("Ошибка загрузки страниц");
            }
        }

        /// <summary>
        /// Loads every URL row into a frozen dictionary keyed by URL id, which
        /// GetInternalUrlsByFilter indexes by id.
        /// </summary>
        public async Task LoadUrlStorage()
        {
            try
            {
                await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async db =>
                {
                    // The query runs synchronously on a thread-pool thread; ToFrozenDictionary
                    // throws if two rows share an id.
                    await Task.Run(() =>
                    {
                        Project.UrlDictionary = db.Urls.Select(x => new ProjectUrlModel
                        {
                            Id = x.Id,
                            Path = x.Path,
                            NoFollow = x.IsNoFollow
                        }).ToFrozenDictionary(x => x.Id, x => x);
                    });
                });
            }
            catch (Exception)
            {
                throw new Exception("Ошибка загрузки ссылок");
            }
        }


        /// <summary>
        /// Loads redirect rows into a frozen dictionary keyed by request path; a duplicate path
        /// makes the load fail with the generic message.
        /// </summary>
        public async Task LoadRedirects()
        {
            try
            {
                await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async db =>
                {
                    await Task.Run(() =>
                    {
                        Project.RedirectDictionary = db.Redirects.Select(x => new ProjectRedirectItemModel
                        {
                            Path = x.Path,
                            Location = x.Location,
                            StatusCode = x.StatusCode,
                            ResponseTime = x.ResponseTime
                        }).ToFrozenDictionary(x => x.Path, x => x);
                    });
                });
            }
            catch (Exception)
            {
                throw new Exception("Ошибка загрузки редиректов");
            }
        }
        #endregion
        /// <summary>
        /// Matches two or more consecutive whitespace characters and is used to fold whitespace in
        /// HtmlRaw.
        /// </summary>
        [GeneratedRegex(@"\s{2,}", RegexOptions.CultureInvariant)]
        private static partial Regex RegexManySpaces();
    }
}
