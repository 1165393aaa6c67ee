/*
 * Collects SEO alert codes for a scanned site, indexes them, saves them to the project database
 * and shapes them for views. CheckProject starts sitemap, URL, redirect and global checks in the
 * background. It then runs three page stages in strict order, each spreading the filtered HTML
 * pages over parallel workers, and every check writes into one shared concurrent map of page key
 * to code to count. That map becomes three frozen indexes and one database row per page and code,
 * and Load rebuilds the same indexes from those rows. The reading methods need one of the two to
 * have run first, and resolve codes through a catalog built in the constructor.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;
using Tools;
using WC.Data;
using WC.Data.Entities;
using WebCrawler.Extensions;
using WebCrawler.Models;
using WebCrawler.Models.Project;
using WebCrawler.Models.WebScanner;
using WebCrawler.Tools;

namespace WebCrawler.Services;

/// <summary>
/// Holds the alert state for the project whose Id comes from the settings service. CheckProject and
/// Load replace the public frozen dictionaries as whole objects and do not edit them in place
/// afterwards. GetAlertsByPageId is the exception: it reassigns the Message of the items they hold.
/// The private catalog is filled once in the constructor and is only read after that.
/// </summary>
public class AlertService
{
    /// <summary>
    /// Supplies the project Id used to open the project database and the scanner settings read at
    /// the start of CheckProject: worker count, duplicate checks and canonical following. Every
    /// CheckItem created here also receives it.
    /// </summary>
    private readonly SettingService _settingService;
    /// <summary>
    /// Opens a project database context through ProjectDbContextFactory. CheckProject uses it to
    /// write alert rows and Load uses it to read them back.
    /// </summary>
    private readonly DataService _dataService;

    /// <summary>
    /// Page alerts keyed by the same int that GetAlertsByPageId receives as a page Id and that is
    /// stored as Alert.Id. Each value holds one AlertItemModel per alert code, with the number of
    /// times that code was reported. It stays null until CheckProject or Load assigns it, so the
    /// reading methods must not run before one of them has. Items in the arrays are shared objects,
    /// so a change made to one through any reader is seen by every later reader.
    /// </summary>
    public FrozenDictionary<int, AlertItemModel[]> AlertDictionary;
    /// <summary>
    /// Inverse index from alert code to the set of page keys that reported that code at least once.
    /// A page appears once per code however high its count, because the value is a HashSet. For
    /// example, a page with code 1042 counted twice is listed once under 1042.
    /// </summary>
    public FrozenDictionary<int, HashSet<int>> IdHashSetByCodeDictionary;
    /// <summary>
    /// Inverse index from message type to the set of page keys that have at least one code of that
    /// type. GetAlertTreeView starts from this set so it visits only pages with matching alerts. It
    /// must still filter each page's items by type, because a page listed under Error can also hold
    /// Warning or OpenGraph codes.
    /// </summary>
    public FrozenDictionary<ContentAlertMessageType, HashSet<int>> IdHashSetByTypeDictionary;

    /// <summary>
    /// Catalog of alert code to display texts and type, built once by CreateAlertDictionary. Codes
    /// missing from it get a fallback, but the two lookup paths differ. GetAlertMessageByKey
    /// returns an empty default model. GetAlertsByPageId substitutes a model titled "Другое" and
    /// typed Another. So an unknown code can show different texts and types depending on which path
    /// last touched it.
    /// </summary>
    private FrozenDictionary<int, AlertMessageModel> _alertDictionary;

    /// <summary>
    /// CreateAlertDictionary only fills the private catalog and uses neither injected service, so
    /// calling it before the fields are assigned does not matter. The public indexes are not set
    /// here; they remain null until CheckProject or Load runs.
    /// </summary>
    public AlertService(SettingService settingService, DataService dataService)
    {
        CreateAlertDictionary();
        _settingService = settingService;
        _dataService = dataService;
    }

    // Основной метод для построения меню категорий алертов и отображения в View
    public void SetAlertToPage(ProjectPageModel page)
    {
        // GetAlertsByPageId refreshes each item's Message from the catalog and returns a new list
        // sorted by type. An unknown page Id therefore yields an empty list, and the page ends at
        // level Another with all three counts zero.
        var alerts = GetAlertsByPageId(page.Id);

        var listAlerts = alerts
            .OrderBy(x => x.Message.Type)
            .ToList();

        // The reset is needed because the same page model can be passed again after a new scan or
        // load. Without it, the counts would add onto the values from the previous call and the
        // level would keep its old value.
        page.AlertLevel = ContentAlertMessageType.Another;
        page.AlertErrorCount = 0;
        page.AlertWarningCount = 0;
        page.AlertRecommendationCount = 0;

        // ToolTip для страницы
        foreach (var alert in listAlerts)
        {
            // Because the list is sorted by type, the first alert whose type is not Another fixes
            // the level, and later alerts cannot change it. An Another-typed alert seen first
            // leaves the slot open for the next alert. Example: sorted types Another, Warning,
            // Recommendation give level Warning. A page whose alerts are all Another keeps
            // Another. Which type wins therefore depends only on the declaration order of the enum
            // values.
            if (page.AlertLevel == ContentAlertMessageType.Another)
            {
                page.AlertLevel = alert.Message.Type;
            }

            // The three counters sum the Count of each matching item, so they measure occurrences,
            // not distinct codes. Example: code 1010 with Count 1 and code 1042 with Count 2, both
            // typed Error in the catalog, give AlertErrorCount 3. Global, OpenGraph and Another
            // alerts can set AlertLevel but add to none of the counters.
            if (alert.Message.Type == ContentAlertMessageType.Error)
            {
                page.AlertErrorCount += alert.Count;
            }

            if (alert.Message.Type == ContentAlertMessageType.Warning)
            {
                page.AlertWarningCount += alert.Count;
            }

            if (alert.Message.Type == ContentAlertMessageType.Recommendation)
            {
                page.AlertRecommendationCount += alert.Count;
            }
        }
    }

    /// <summary>
    /// Runs the full alert analysis for one scan result. Each stage's start callback fires before
    /// that stage's work. Its progress callback receives the page total, the pages processed and a
    /// floored percentage about every 100 ms, called from a thread-pool thread, so callers that
    /// touch thread-bound objects must marshal. When the method finishes, the three public indexes
    /// have been replaced and the same data has been written to the project database.
    /// </summary>
    public async Task CheckProject
    (
        WebScannerModel webScanner,
        Action startStage1,
        Action<int, int, int> progressStage1,
        Action startStage2,
        Action<int, int, int> progressStage2,
        Action startStage3,
        Action<int, int, int> progressStage3,
        HttpClient httpClient
    )
    {
        // Stage 1 is announced before the four background checks start, so the caller sees the
        // first stage begin as soon as the method begins running.
        startStage1.Invoke();

        // Глобальные алерты по проекту
        ConcurrentDictionary<int, ConcurrentDictionary<int, int>> alerts = [];

        // The four side checks start immediately and run in parallel with all three page stages;
        // they are awaited only at the very end, together with stage 3. Each lambda builds its own
        // CheckItem around the shared alerts map. So the only state they share with the stage
        // workers is that concurrent dictionary and the settings service.
        var checkSiteMaps = Task.Run
       (() =>
       {
           // The sitemap check writes its findings straight into the shared alerts map, so the
           // task returns nothing and is awaited only so that its work is finished before the map
           // is read.
           CheckItem checkItem = new(alerts, _settingService);
           checkItem.CheckForErrorsSiteMap(webScanner);
       });

        var checkUrls = Task.Run
       (() =>
       {
           // The URL check gets its own UrlTool, so no UrlTool instance is used from two threads
           // at once.
           UrlTool urlTool = new();
           CheckItem checkItem = new(alerts, _settingService);
           checkItem.CheckForErrorsUrls(webScanner, urlTool);
       });

        var checkRedirects = Task.Run
       (() =>
       {
           // The redirect check receives the whole scan result rather than the filtered pages
           // array, so it is not limited by the internal, 200 and text/html filter applied below.
           CheckItem checkItem = new(alerts, _settingService);
           checkItem.CheckForErrorsRedirects(webScanner);
       });

        // The lambda is async, so Task.Run returns a proxy task. That task completes only when
        // CheckGlobalErrors finishes, not when the lambda reaches its first await. Awaiting
        // checkGlobal later therefore waits for the whole global check and observes its
        // exceptions.
        var checkGlobal = Task.Run
       (async () =>
       {
           // Only this CheckItem receives the HttpClient; every other construction in this method
           // uses the two-argument form.
           CheckItem checkItem = new(alerts, _settingService, httpClient);
           await checkItem.CheckGlobalErrors(webScanner);
       });

        // Each counter is incremented by many workers and read by one poller, so it has to be
        // atomic. A separate counter per stage lets each stage's progress start again from zero.
        AtomicCounter counterStage1 = new();
        AtomicCounter counterStage2 = new();
        AtomicCounter counterStage3 = new();

        // The three scanner settings are read once, before any stage, so a settings change during
        // the run does not affect it. TaskQuantity sets how many workers each stage starts and
        // sizes the task array.
        var taskQuantity = _settingService.Settings.Scanner.TaskQuantity;
        var checksDuplicatePages = _settingService.Settings.Scanner.ChecksDuplicatePages;
        var followCanonical = _settingService.Settings.Scanner.FollowCanonical;

        // All three stages reuse this one array. That works because each stage awaits
        // Task.WhenAll(tasks), and the method awaits that stage before the next one starts. So a
        // slot is overwritten only after its previous task has finished.
        var tasks = new Task[taskQuantity];

        // pages находит все страницы с кодом 200 и видом "html/text"
        var pages = await Task.Run
        (() => webScanner.Pages
        ?
        .Where(x => x is { IsInternal: true } and { StatusCode: 200 } and { ContentType: "text/html" })
        .ToArray()
        );

        // This total is used by all three progress reporters. The filter keeps internal pages
        // whose status is 200 and whose ContentType equals exactly the string text/html, so a
        // value such as text/html; charset=utf-8 is left out. When webScanner.Pages is null, the
        // null-conditional yields null and count becomes 0.
        var count = pages?.Length ?? 0;

        // Stage 1
        var stage1 = Task.Run
       (async () =>
       {
           // The list pattern [_, ..] matches only a non-null array with at least one element.
           // With no pages the stage task completes at once, and the poller reports 100 percent
           // for a total of 0 on its first tick.
           if (pages is [_, ..])
           {
               {
                   // Each stage fills a fresh bag from the same array, so every stage processes
                   // every page once. TryTake hands each page to exactly one worker. Workers that
                   // finish cheap pages simply take more, rather than each working through a fixed
                   // share.
                   ConcurrentBag<WebScannerPageModel> bagPages = new(pages);

                   // Starts TaskQuantity workers that drain the bag concurrently. The poller stops
                   // only when the counter reaches the page total. So at least one worker must
                   // run, and every page taken must be counted, for the stage to end.
                   for (var i = 0; i < taskQuantity; i++)
                   {
                       tasks[i] = Task.Run
                      (() =>
                      {
                          {
                              // Each worker builds its own CheckItem and UrlTool. So among the
                              // objects created here, only the alerts map and the settings service
                              // are reached from several threads at once.
                              CheckItem checkItem = new(alerts, _settingService);
                              UrlTool urlTool = new();

                              while (bagPages.TryTake(out var page))
                              {
                                  // A page without content is not checked but still falls through
                                  // to the increment. Without that, the counter would stop short
                                  // of count and the progress loop would never reach 100.
                                  if (page.Content is { } content)
                                  {
                                      checkItem.CheckForErrorsCanonicalStage1(page, content, urlTool);
                                  }

                                  // The increment follows the check, so the reported value lags
                                  // the pages still being worked on. It reaches count only when
                                  // the last worker has finished its last page.
                                  counterStage1.Increment();
                              }
                          }
                      });
                   }
               }

               // The stage task completes only after every worker has found the bag empty and
               // returned.
               await Task.WhenAll(tasks);
           }
       });

        // The poller runs beside the workers and reports on a fixed 100 ms cadence rather than
        // once per page, so the callback rate does not grow with the number of pages. The delay
        // comes before each computation, and the loop ends only after a tick computes 100. So
        // every stage reports at least once, and its last report carries the final totals.
        var counter1 = Task.Run
       (async () =>
       {
           int percent;

           {
               do
               {
                   await Task.Delay(100);

                   // Casting to decimal keeps the fraction before flooring; integer division would
                   // give 0 for every partial value. Example: count 3 with 2 processed gives
                   // 2/3*100 ≈ 66.67, floored to 66. With 3 processed it gives exactly 100 and the
                   // loop stops. With count 0 the first branch returns 100 directly, so there is
                   // no division by zero.
                   percent = count == 0
                       ? 100
                       : (int)Math.Floor((decimal)counterStage1.Value / count * 100);

                   // The arguments are total pages, pages processed so far and the floored
                   // percent, in that order.
                   progressStage1.Invoke(count, counterStage1.Value, percent);
               } while (percent != 100);
           }
       });

        // Awaiting both ensures that stage 1 has finished and its final 100 percent has been
        // reported before stage 2 is announced. The side checks started earlier keep running
        // meanwhile.
        await Task.WhenAll(counter1, stage1);

        startStage2.Invoke();

        // Stage 2
        var stage2 = Task.Run
       (async () =>
       {
           if (pages is [_, ..])
           {
               {
                   ConcurrentBag<WebScannerPageModel> bagPages = new(pages);

                   for (var i = 0; i < taskQuantity; i++)
                   {
                       tasks[i] = Task.Run
                      (() =>
                      {
                          {
                              CheckItem checkItem = new(alerts, _settingService);

                              while (bagPages.TryTake(out var page))
                              {
                                  if (page.Content is { } content)
                                  {
                                      // Duplicate checks run only when the setting is exactly
                                      // true. Each of them receives the full pages array, so every
                                      // one of the n per-page calls is handed all n filtered pages
                                      // for comparison.
                                      if (checksDuplicatePages is true)
                                      {
                                          checkItem.PageComparisons(page, pages, content);
                                          // followCanonical is the FollowCanonical value captured
                                          // before stage 1. It is passed unchanged to every check
                                          // here that takes it.
                                          checkItem.CheckContentIdentity(page, pages, content, followCanonical);
                                      }

                                      // These six checks run for every page with content, whatever
                                      // the duplicate setting. The image check receives only the
                                      // page and its content, the Open Graph check also gets the
                                      // whole scan result, and the others also get the pages
                                      // array.
                                      checkItem.CheckForErrorsTitleTag(page, pages, content, followCanonical);
                                      checkItem.CheckForErrorsMetaTag(page, pages, content, followCanonical);
                                      checkItem.CheckForErrorsH1Tag(page, pages, content, followCanonical);
                                      checkItem.CheckForErrorsImagesTag(page, content);
                                      checkItem.CheckForErrorsOpenGraph(page, content, webScanner);
                                      checkItem.CheckForErrorsAnother(page, pages, content);
                                  }

                                  counterStage2.Increment();
                              }
                          }
                      });
                   }
               }

               await Task.WhenAll(tasks);
           }
       });

        var counter2 = Task.Run
       (async () =>
       {
           int percent;

           {
               do
               {
                   await Task.Delay(100);

                   percent = count == 0
                       ? 100
                       : (int)Math.Floor((decimal)counterStage2.Value / count * 100);

                   progressStage2.Invoke(count, counterStage2.Value, percent);
               } while (percent != 100);
           }
       });

        // Stage 3 starts only after stage 2 has drained its bag and sent its final report. So
        // whatever stages 1 and 2 wrote is already in the shared map when the second canonical
        // pass runs.
        await Task.WhenAll(counter2, stage2);

        // Because of the awaits above, the callbacks arrive in a fixed sequence: start1, its
        // progress reports, start2, its reports, start3, its reports.
        startStage3.Invoke();

        // Stage 3
        var stage3 = Task.Run
       (async () =>
       {
           if (pages is [_, ..])
           {
               {
                   ConcurrentBag<WebScannerPageModel> bagPages = new(pages);

                   for (var i = 0; i < taskQuantity; i++)
                   {
                       tasks[i] = Task.Run
                      (() =>
                      {
                          {
                              CheckItem checkItem = new(alerts, _settingService);
                              UrlTool urlTool = new();

                              while (bagPages.TryTake(out var page))
                              {
                                  if (page.Content is { } content)
                                  {
                                      // The second canonical pass gives each worker a fresh
                                      // UrlTool, as stage 1 does; stage 2 creates none.
                                      checkItem.CheckForErrorsCanonicalStage3(page, content, urlTool);
                                  }

                                  counterStage3.Increment();
                              }
                          }
                      });
                   }
               }

               await Task.WhenAll(tasks);
           }
       });

        var counter3 = Task.Run
       (async () =>
       {
           int percent;

           {
               do
               {
                   await Task.Delay(100);

                   percent = count == 0
                       ? 100
                       : (int)Math.Floor((decimal)counterStage3.Value / count * 100);

                   progressStage3.Invoke(count, counterStage3.Value, percent);
               } while (percent != 100);
           }
       });

        // Besides stage 3 and its poller, this is where the four side checks are awaited. Only
        // after this point are all writers done, so the map read below is complete. Reading it
        // earlier could miss codes the side checks were still adding.
        await Task.WhenAll(counter3, stage3, checkGlobal, checkRedirects, checkSiteMaps, checkUrls);

        // Three fresh dictionaries are filled and only then frozen and assigned. So the public
        // fields never point at a dictionary that is still being built.
        Dictionary<int, AlertItemModel[]> alertDictionary = [];
        Dictionary<int, HashSet<int>> alertIdHashSetsByCodeDictionary = [];
        Dictionary<ContentAlertMessageType, HashSet<int>> alertIdHashSetsByTypeDictionary = [];

        // Enumerating a ConcurrentDictionary gives a moment-in-time view. Here every writer has
        // already finished, so that view holds every recorded alert.
        foreach (var pageAlerts in alerts)
        {
            // Turns the page's code-to-count map into an array of AlertItemModel carrying the
            // catalog message. TryAdd always succeeds here, because the outer keys of the
            // concurrent map are unique.
            alertDictionary.TryAdd(pageAlerts.Key, pageAlerts.Value.Select(s => new AlertItemModel
            {
                Code = s.Key,
                Count = s.Value,
                Message = GetAlertMessageByKey(s.Key)
            }).ToArray());

            // Worked example: alerts {7: {1010: 1, 1042: 2}, 9: {1010: 1}}. AlertDictionary gets 7
            // with two items and 9 with one. The code index gets 1010 with {7, 9} and 1042 with
            // {7}. The type index gets Error with {7, 9}, because both codes are typed Error in
            // the catalog. Counts decide membership in neither set.
            foreach (var codeCount in pageAlerts.Value)
            {
                // The first time a code is seen, it gets a new one-element set; later pages are
                // added to that set, and HashSet.Add ignores a page already present.
                if (alertIdHashSetsByCodeDictionary.TryGetValue(codeCount.Key, out var hashSet))
                {
                    hashSet.Add(pageAlerts.Key);
                }
                else
                {
                    alertIdHashSetsByCodeDictionary.TryAdd(codeCount.Key, [pageAlerts.Key]);
                }

                // The type comes from the catalog, so a code missing from it is filed under the
                // Type of a default AlertMessageModel rather than skipped.
                var message = GetAlertMessageByKey(codeCount.Key);

                if (alertIdHashSetsByTypeDictionary.TryGetValue(message.Type, out var hashSetType))
                {
                    hashSetType.Add(pageAlerts.Key);
                }
                else
                {
                    alertIdHashSetsByTypeDictionary.TryAdd(message.Type, [pageAlerts.Key]);
                }
            }
        }

        // ToFrozenDictionary builds read-optimized immutable dictionaries. Their values are the
        // same arrays and HashSets built above, not copies.
        AlertDictionary = alertDictionary.ToFrozenDictionary();
        IdHashSetByCodeDictionary = alertIdHashSetsByCodeDictionary.ToFrozenDictionary();
        IdHashSetByTypeDictionary = alertIdHashSetsByTypeDictionary.ToFrozenDictionary();

        // The in-memory indexes are published before this write begins, so they already reflect
        // the new scan while the rows are being saved.
        await _dataService.ProjectDbContextFactory
       (
        _settingService.Settings.Id,
        async db =>
        {
            // await using disposes the transaction when the callback leaves this scope, whether it
            // committed, rolled back or threw.
            await using var tran = await db.Database.CustomBeginTransactionAsync();

            try
            {
                // Flattens the map into one Alert row per page and code: Id takes the page key,
                // Code the alert code and Count its occurrences. Example: page 7 with codes 1010
                // and 1042 yields two rows with Id 7. Load later groups these rows by Id to
                // rebuild the same page entries.
                await db.Alerts.AddRangeAsync
                (
                 alerts.SelectMany(sm => sm.Value.Select(s => new Alert
                 {
                     Id = sm.Key,
                     Code = s.Key,
                     Count = s.Value
                 }))
                );

                // SaveChangesAsync writes the rows inside the open transaction; none of them is
                // durable until CommitAsync succeeds.
                await db.SaveChangesAsync();
                await tran.CommitAsync();
            }
            catch (Exception)
            {
                // If saving fails, the transaction is rolled back and the exception is rethrown
                // to the caller. The in-memory indexes set above stay in place either way.
                await tran.RollbackAsync();
                // throw without an operand rethrows the original exception with its stack trace
                // intact.
                throw;
            }
        }
       );
    }

    /// <summary>
    /// Returns one page's alerts sorted by message type. A page key absent from AlertDictionary
    /// gives an empty list. The list is new on each call, but its items are the stored objects. So
    /// a caller that edits them changes AlertDictionary too, as SetAlertToPage's totals and
    /// GetAlertTreeView's inputs would show.
    /// </summary>
    public List<AlertItemModel> GetAlertsByPageId(int id)
    {
        var alerts = AlertDictionary.TryGetValue(id, out var value)
            ? value
            : [];

        foreach (var alert in alerts)
        {
            // Every call overwrites each stored item's Message from the catalog. A code missing
            // from the catalog gets a model titled "Другое" with type Another, and that
            // replacement stays on the stored item for all later readers of AlertDictionary.
            alert.Message = _alertDictionary.TryGetValue(alert.Code, out var message)
                ? message
                : new AlertMessageModel
                {
                    Title = "Другое",
                    Type = ContentAlertMessageType.Another
                };
        }

        // Ordering by Type groups alerts by category in the enum's declaration order. OrderBy is a
        // stable sort, so items of equal type keep their stored order.
        return alerts
            .OrderBy(x => x.Message.Type)
            .ToList();
    }

    private void Clear()
    {
    }

    // Загрузка алертов
    public async Task Load()
    {
        // Replaces the three public indexes with data read from the project database. Any
        // exception, from opening the context to building the indexes, is replaced by a new
        // Exception with a fixed message. If the failure happens before the assignments, the
        // previous indexes stay in place.
        try
        {
            Clear();

            await _dataService.ProjectDbContextFactory
           (
            _settingService.Settings.Id,
            async db =>
            {
                // Rows are grouped by Id, the page key that CheckProject writes, so each group
                // holds every stored code for one page. ToArrayAsync materializes the groups
                // before they are walked.
                var alerts = await db.Alerts
                   .GroupBy(g => g.Id)
                   .ToArrayAsync();

                Dictionary<int, AlertItemModel[]> alertDictionary = [];
                Dictionary<int, HashSet<int>> alertIdHashSetsByCodeDictionary = [];
                Dictionary<ContentAlertMessageType, HashSet<int>> alertIdHashSetsByTypeDictionary = [];

                foreach (var alert in alerts)
                {
                    // From here on, the build mirrors the one in CheckProject, with Code and Count
                    // coming from the entity instead of the concurrent map. The two must stay in
                    // step, so that a loaded project yields the same indexes as a fresh scan. If
                    // two rows share both Id and Code, that page's array holds two items with the
                    // code, while the HashSets still list the page once.
                    alertDictionary.TryAdd(alert.Key, alert.Select(s => new AlertItemModel
                    {
                        Code = s.Code,
                        Count = s.Count,
                        Message = GetAlertMessageByKey(s.Code)
                    }).ToArray());

                    foreach (var entity in alert)
                    {
                        if (alertIdHashSetsByCodeDictionary.TryGetValue(entity.Code, out var hashSetCode))
                        {
                            hashSetCode.Add(alert.Key);
                        }
                        else
                        {
                            alertIdHashSetsByCodeDictionary.TryAdd(entity.Code, [alert.Key]);
                        }

                        // The catalog decides the type here as well, so a stored code the catalog
                        // no longer contains is filed under a default message's Type.
                        var message = GetAlertMessageByKey(entity.Code);

                        if (alertIdHashSetsByTypeDictionary.TryGetValue(message.Type, out var hashSetType))
                        {
                            hashSetType.Add(alert.Key);
                        }
                        else
                        {
                            alertIdHashSetsByTypeDictionary.TryAdd(message.Type, [alert.Key]);
                        }
                    }
                }

                // These assignments run inside the context callback, after every group has been
                // processed. So a failure partway through leaves the old indexes untouched.
                AlertDictionary = alertDictionary.ToFrozenDictionary();
                IdHashSetByCodeDictionary = alertIdHashSetsByCodeDictionary.ToFrozenDictionary();
                IdHashSetByTypeDictionary = alertIdHashSetsByTypeDictionary.ToFrozenDictionary();
            }
           );
        }
        catch (Exception)
        {
            throw new Exception("Ошибка загрузки ошибок");
        }
    }

    // Вывод дерева алертов без учета страницы проекта
    public List<ContentAlertTreeViewModel> GetAlertTreeView()
    {
        // Builds the project-wide category tree in a fixed order: Global, Error, Warning,
        // Recommendation, OpenGraph. Codes typed Another have no category and are left out. The
        // list and its items are created on every call, so totals start from each model's initial
        // values and nothing carries over between calls.
        List<ContentAlertTreeViewModel> contentAlertTreeViews =
        [
            new ContentAlertTreeViewModel
            {
                Title = "Глобальные",
                Type = ContentAlertMessageType.Global
            },

            new ContentAlertTreeViewModel
            {
                Title = "Критические",
                Type = ContentAlertMessageType.Error
            },

            new ContentAlertTreeViewModel
            {
                Title = "Не критические",
                Type = ContentAlertMessageType.Warning
            },

            new ContentAlertTreeViewModel
            {
                Title = "Рекомендации",
                Type = ContentAlertMessageType.Recommendation
            },

            new ContentAlertTreeViewModel
            {
                Title = "Микроразметка (Open Graph)",
                Type = ContentAlertMessageType.OpenGraph
            },
        ];

        // For each category, only the pages listed for its type in IdHashSetByTypeDictionary are
        // visited. A category with no such pages is returned just as it was constructed.
        foreach (var category in contentAlertTreeViews)
        {
            // Ищем айдишники которые есть в типе алерта
            if (IdHashSetByTypeDictionary.TryGetValue(category.Type, out var hashSet))
            {
                foreach (var id in hashSet)
                {
                    // Алерты страницы с этим айдишником
                    if (AlertDictionary.TryGetValue(id, out var items))
                    {
                        foreach (var item in items)
                        {
                            // Учитываем только алерты нужного типа
                            var message = GetAlertMessageByKey(item.Code);

                            // A page listed under this type may also hold codes of other types, so
                            // each item is checked against the catalog again. Without this check,
                            // a page with one Error code and one Warning code would add its
                            // Warning counts to the Error category.
                            if (message.Type == category.Type)
                            {
                                // Counts are merged per code across pages. Example: in the Error
                                // category, page 7 with 1010:1 and 1042:2 plus page 9 with 1010:1
                                // gives entries 1010 with 2 and 1042 with 2, and a category Count
                                // of 4. Each entry is a new AlertItemModel, so adding to it does
                                // not change the items stored in AlertDictionary.
                                if (category.Dictionary.TryGetValue(item.Code, out var alert))
                                {
                                    alert.Count += item.Count;
                                }
                                else
                                {
                                    category.Dictionary.TryAdd
                                   (
                                    item.Code,
                                    new AlertItemModel
                                    {
                                        Code = item.Code,
                                        Count = item.Count,
                                        Message = message
                                    }
                                   );
                                }

                                // The category Count is the sum of occurrences over all its codes
                                // and pages, not the number of pages or of distinct codes.
                                category.Count += item.Count;
                            }
                        }
                    }
                }
            }
        }

        return contentAlertTreeViews;
    }

    /// <summary>
    /// Resolves a code to its catalog message. An unknown code yields a new AlertMessageModel on
    /// each call, with the model's default Title and Type. Callers in this class therefore always
    /// get an object back, never null.
    /// </summary>
    private AlertMessageModel GetAlertMessageByKey(int code)
    {
        return _alertDictionary.TryGetValue(code, out var alertMessage)
            ? alertMessage
            : new AlertMessageModel();
    }

    /// <summary>
    /// Fills the private catalog once, from the constructor. A new alert code needs an entry here
    /// with Title, Description, MessageDanger, MessageHowFix and Type. The Type decides which page
    /// counter, tree category and by-type index set the code lands in.
    /// </summary>
    private void CreateAlertDictionary()
    {
        // The collection initializer calls Add for each entry, so a repeated code throws
        // ArgumentException while the service is being constructed. Entry order here has no effect
        // on lookups. Each entry's Type drives grouping: for example, 1000 is typed Warning, 1010
        // Error and 1013 Recommendation. So a missing title and a title of the wrong length end up
        // on different counters.
        Dictionary<int, AlertMessageModel> alertDictionary = new()
        {
            #region 1000-1055 -- Ошибки элементов страницы
            // Images
            {
                1000, new AlertMessageModel
                {
                    Title = "Отсутствует или пустой атрибут alt у изображений",
                    Description =
                        "Атрибут ALT — это часть html-кода, которая отвечает за альтернативный текст, описание того, что изображено на картинке. И если изображение по каким-то причинам не загрузилось (например, в браузере отключены изображения), пользователю показывается текст, указанный в атрибуте ALT. \nТег ALT выводит текст раньше загрузки самого изображения, т.е. при медленной загрузке содержимого страницы пользователь также вначале увидит ALT-текст, который сменится самой картинкой.",
                    MessageDanger =
                        "Теги-ALT важны для SEO , поскольку они помогают поисковым системам понимать содержание ваших изображений. \nИх отсутствие может привести к игнорированию картинок сайта поисковиками, отсутствию в поисковой выдаче ваших изображений и потере трафика.",
                    MessageHowFix = "Необходимо задавать точное описание изображения с ключевым словом в составе.",
                    Type = ContentAlertMessageType.Warning
                }
            },

            // Title START
            {
                1010, new AlertMessageModel
                {
                    Title = "Тег <title> не найден или пустой",
                    Description =
                        "Тег <title> прописывается внутри контейнера <head>. <title> не является частью видимого пользователю содержимого страницы. <title> отвечает за вывод заголовка окна в браузере, а главное, за заголовок в сниппете (анонсе страницы в поисковой выдаче).\n" +
                        "<title> является наиболее важным элементом для SEO-продвижения, он первым привлекает внимание пользователей и значительно влияет на ранжирование страниц в поиске. С его помощью поисковик определяет релевантность страницы поисковому запросу.",
                    MessageDanger =
                        "При отсутствии тега title поисковики генерируют заголовок сниппета автоматически, такой заголовок не всегда является информативным и может не соответстввать содержимому страницы. Из-за этого падает кликабельность, позиции сайта в поисковой выдаче.",
                    MessageHowFix = "Заполнить title, используя ключевые слова, но не злоупотреблять ими. Title должен отвечать интенту пользователя и быть релевантым содержимому страницы.",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1011, new AlertMessageModel
                {
                    Title = "Тегов <title> больше одного",
                    Description =
                        "Тег <title> прописывается внутри контейнера <head>. <title> не является частью видимого пользователю содержимого страницы. <title> отвечает за вывод заголовка окна в браузере, а главное, за заголовок в сниппете (анонсе страницы в поисковой выдаче).\n" +
                        "<title> является наиболее важным элементом для SEO-продвижения, он первым привлекает внимание пользователей и значительно влияет на ранжирование страниц в поиске. С его помощью поисковик определяет релевантность страницы поисковому запросу.",
                    MessageDanger =
                        "Два и более тега <title> на одной странице - серьезная техническая ошибка, тег <title> может быть только один для одной страницы.",
                    MessageHowFix = "Устранить лишний тег, оставить наиболее важный.",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1013, new AlertMessageModel
                {
                    Title = "Кол-во символов <title> вне диапазона (от 30 до 80)",
                    Description = "Длина title должна быть от 30 до 80 символов.",
                    MessageDanger =
                        "Если title меньше 30, то вы не используете все доступные символы, которые можно было бы потратить на добавление нужных ключей. Если title больше, то он не будет полностью отображаться на поиске.",
                    MessageHowFix =
                        "Стараться не выходить за рамки диапазона. Например, прописывать теги в excel и пользоваться функцией ДЛСТР для учета кол-ва символов.",
                    Type = ContentAlertMessageType.Recommendation
                }
            },
            {
                1014, new AlertMessageModel
                {
                    Title = "Дубликат мета-тега <title>",
                    Description =
                        "Тег <title> прописывается внутри контейнера <head>. <title> не является частью видимого пользователю содержимого страницы. <title> отвечает за вывод заголовка окна и за заголовок в сниппете (анонсе страницы в поисковой выдаче).",
                    MessageDanger =
                        "<title> является наиболее важным элементом для SEO-продвижения, он первым привлекает внимание пользователей и значительно влияет на ранжирование страниц в поиске. С его помощью поисковик определяет релевантность страницы запросу пользователя. \nДубликат тега <title> является серьезной технической ошибкой и мешает попаданию страниц сайта в ТОП выдачи. Возможная каннибализация ключевых слов: ситуация, когда разные страницы конкурируют за одни и те же поисковые запросы.",
                    MessageHowFix =
                        "Устранить дубликат подходящим способом. Если одинаковый тег обнаружился на страницах с разным контентом, то необходимо произвести замену тега на одной из страниц. \nЕсли же дубликат тега формируется под воздействием дублей самой страницы, прочитайте справку «Дубли страницы».",
                    Type = ContentAlertMessageType.Error
                }
            },

            // Title END


            // Meta START
            {
                1030, new AlertMessageModel
                {
                    Title = "Мета-тег <description> отсутствует или пустой",
                    Description =
                        "Мета-тег <description> прописывается внутри контейнера <head> и является служебным. С его помощью формируется описание в сниппете (анонсе страницы в поисковой выдаче).Значение тега description для SEO-продвижения довольно существенное.\nЕсли грамотоно использовать возможности мета-тега, с его помощью можно получить превосходство над конкурентами по важным ключевым словам.",
                    MessageDanger =
                        "При отсутствии мета-тега <description> поисковики генерируют заголовок сниппета автоматически, такой заголовок не всегда является информативным и может не отвечать содержимому страницы, либо не содержать нужных ключевых слов. \nИз-за этого падает кликабельность объявления. Позиции страницы в поисковой выдаче могут снизиться. Также некоррекное описание может повлиять на поведенческие факторы.",
                    MessageHowFix =
                        "Указать мета-тег <description> в соответствии с основными правилами для всех канонических страниц сайта. В мета-тег <description> нужно интегрировать ключевые фразы, по которым продвигается страница (чем ближе ключ к началу описания, тем выше его значимость). \nПри этом стоит избегать заспамленности ключевыми словами, описание должно быть информативным и привлекательным для пользователя и отражать содержимое страницы.",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1033, new AlertMessageModel
                {
                    Title = "Кол-во символов мета-тега <description> вне диапазона (от 140 до 180)",
                    Description = "Оптимальная длина description от 140 до 180 символов. ",
                    MessageDanger =
                        "Если description меньше 140, то вы не используете все доступные символы, которые можно было бы потратить на добавление нужных ключей. Если description больше, то он не будет полностью отображаться в поисковом сниппете. \nОднако бытует мнение, чем больше описание, тем больше ключевых слов используется, что позитивно влияет на продвижение страницы. Максимально допустимое кол-во символов в description 250.",
                    MessageHowFix =
                        "Стараться не выходить за рамки диапазона. Например, прописывать теги в excel и пользоваться функцией ДЛСТР для учета кол-ва символов.",
                    Type = ContentAlertMessageType.Recommendation
                }
            },
            {
                1034, new AlertMessageModel
                {
                    Title = "Дубликат мета-тега <description>",
                    Description =
                        "Мета-тег <description> прописывается внутри контейнера <head> и является служебным. С его помощью формируется описание в сниппете (анонсе страницы в поисковой выдаче). Значение тега <description> в SEO довольно существенное. \nЕсли грамотоно использовать возможности мета-тега, с его помощью можно получить превосходство над конкурентами по важным ключевым словам.",
                    MessageDanger =
                        "Дубликат мета-тега <description> является серьезной технической ошибкой и мешает попаданию сайта в ТОП выдачи. ",
                    MessageHowFix =
                        "Устранить дубликат подходящим способом. Если одинаковый тег обнаружился на страницах с разным контентом, то необходимо произвести замену тега на одной из страниц. Если же дубликат тега формируется под воздействием дублей самой страницы, прочитайте справку «Дубли страницы».",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1035, new AlertMessageModel
                {
                    Title = "Одинаковые <title> и <description> в пределах одной страницы",
                    Description =
                        "Для успешного продвижения сайта следует использовать все возможности тегов и все доступные символы, включая как можно больше вариаций нужных ключей в тегах (не забывая о том, что текст пишется не только для роботов, но и для человека, совершающего клик).",
                    MessageDanger =
                        "Если ваши title (заголовок сниппета) и description (описание) совпадают, то вы теряете возможность диверсифицировать ключи.",
                    MessageHowFix =
                        "Создать уникальные мета-теги title и description, располагая важные ключевые слова ближе к началу каждого тега.",
                    Type = ContentAlertMessageType.Recommendation
                }
            },
            {
                1036, new AlertMessageModel
                {
                    Title = "Мета-тег <description> содержит более 250 символов",
                    Description = "Оптимальная длина description от 140 до 180 символов. ",
                    MessageDanger =
                        "Если description меньше 140, то вы не используете все доступные символы, которые можно было бы потратить на добавление нужных ключей. Если description больше 180, то он не будет полностью отображаться на поиске. Допустимое кол-во символов в description 250.",
                    MessageHowFix =
                        "Стараться не выходить за рамки диапазона. Например, прописывать теги в excel и пользоваться функцией ДЛСТР для учета кол-ва символов.",
                    Type = ContentAlertMessageType.Recommendation
                }
            },

            // Meta END

            // H1 START
            {
                1040, new AlertMessageModel
                {
                    Title = "Заголовков <h1> отсутствует или пустой",
                    Description = "<h1> – это главный заголовок страницы, обозначающий ее содержимое.",
                    MessageDanger =
                        "Если не использовать тег <h1> на странице, то поисковые системы могут некорректно интерпретировать содержимое страницы. \nЕсли же заголовок скрыт от пользователя, то этот подход поисковые системы могут посчитать неудобным или даже обманывающим пользователя и применить санкции, позиции страницы могут быть понижены.",
                    MessageHowFix = "Добавить для страницы подходящий заголовок с основным ключевым словом (10-60 символов) ",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1042, new AlertMessageModel
                {
                    Title = "Заголовков <h1> больше одного в пределах одной страницы",
                    Description =
                        "Заголовок <h1> является заголовком первого уровня. <h1> вляется главным заголовком страницы, обозначающим ее содержимое. \n<h1> -  первое, что видят пользователи на странице, и имеет большое значение для поведенческих факторов, которые последнее время все больше влияют на SEO-продвижение.",
                    MessageDanger = "На странице может быть только один заголовок типа <h1>, остальное считается серьезной технической ошибкой.",
                    MessageHowFix =
                        "Убрать другие заголовки типа <h1> или заменить на <h2>, который ниже по иерархии. \nДобиться нужного вида (большего размера) для заголока <h2>, можно с помощью применения стилей CSS.",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1043, new AlertMessageModel
                {
                    Title = "Одинаковые <title> и <h1> в пределах одной страницы",
                    Description =
                        "Мета-тег <title> является частью поискового сниппета, заголовком вашего объявления на поиске. \nТег <title> содержит основные ключи, поисковые запросы пользователей, и мотивируют на дальнейший переход по ссылке на страницу.\n" +
                        "<h1> – главный заголовок на странице, отображающий ее содержимое. Это может быть синоним основного ключа, используемого в title.",
                    MessageDanger =
                        "Используя одинаковые <title> и <h1> вы не используете весь доступный потенциал, не включаете альтернативные ключи, по которым пользователь может искать необходимую информацию.",
                    MessageHowFix =
                        "Выбирать ключи близкие по значению, использрвать ключи-синонимы для <title> и для заголовка <h1>. \nПри этом некорректно просто изменить порядок слов или сократить заголовок для использования в сниппете. Ключи не должны быть полностью идентичны.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1044, new AlertMessageModel
                {
                    Title = "Дубликат заголовка <h1>",
                    Description =
                        "Заголовок <h1> является заголовком первого уровня, главным заголовком страницы, обозначающим ее содержимое. \nДубли заголовков могут говорить об идентичном содежимом разных по сути страниц, либо о наличии технических дублей. ",
                    MessageDanger =
                        "При наличии дублей заголовков возможна каннибализация ключевых слов: когда разные страницы сайта конкурируют за одни и те же поисковые запросы. Это оказывают негативное воздействие на продвижение страниц сайта с дублями h1.",
                    MessageHowFix =
                        "Необходимо устранить дубликат заголовка подходящим способом. \nЕсли одинаковый заголовок обнаружился на страницах с разным контентом, то необходимо произвести замену заголовка на одной из страниц. \nЕсли же страницы имеют одинаковое содержимое, прочитайте справку «Дубли страницы».",
                    Type = ContentAlertMessageType.Error
                }
            },
            // H1 END

            // H РАЗМЕТКА
            {
                1055, new AlertMessageModel
                {
                    Title = "Заголовок <h1> не первый в иерархии заголовков",
                    Description = "Заголовок <h1> - заголовок первого ранга и должен быть первым на странице, до заголовков второго, третьего уровня и пр.",
                    MessageDanger =
                        "<h1> - заголовок, который сообщает поисковым системам, о чем ваша страница, и соотвествтенно должен стоять первым/выше заголовков h2-h6. \nНарушение иерархии заголовков может привести к тому, что поисковые роботы не смогут адекватно оценить структуру информации на странице, что негативно скажется на ее позициях в поисковой выдаче.",
                    MessageHowFix =
                        "Используйте только один заголовок <h1> на странице и устанавливайте его выше остальных заголовков на странице. \nВ <h1> должен входить ключевой запрос, соответствующий содержимому страницы и отличный от тега title. \nЕсли с точки зрения дизайна заголовок <h1> очень большой, не стоит использовать заголовок ниже уровнем, необходимо воспользоваться стилями.",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1056, new AlertMessageModel
                {
                    Title = "Нарушена иерархия заголовков <h1>...<h6>",
                    Description = "Заголовки <h1>...<h6> должны располагаться последовательно на странице сайта, так, например <h6>, не должен находиться выше/ближе к началу страницы, чем <h2>",
                    MessageDanger =
                        "Нарушение иерархии заголовков может привести к тому, что поисковые роботы не смогут адекватно оценить структуру информации на странице, что негативно скажется на ее позициях в поисковой выдаче.",
                    MessageHowFix =
                        "Как исправить: соблюдать иерархию заголовков, располагать заголовки последовательно. С точки зрения дизайна не стоит использовать слишком много типов заголовков, достаточно двух-трех (h1, h2, h3), располгающихся последовательно и разделяющих контент по смыслу.",
                    Type = ContentAlertMessageType.Warning
                }
            },

            // РЕДИРЕКТЫ
            {
                1500, new AlertMessageModel
                {
                    Title = "Битый редирект",
                    Description = "Битые редиректы указывают на несуществующие страницы, отдающие код ошибки 4xx.",
                    MessageDanger = "Съедают краулинговый бюджет, указывая поисковикам на битые страницы.",
                    MessageHowFix = "Починить страницу, отдающую ошибку 4xx. Или изменить направление редиректа.",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1501, new AlertMessageModel
                {
                    Title = "Кольцевой редирект",
                    Description = "Кольцевой редирект или цикличный является бесконечным обращением браузера по адресу одной и той же страницы.",
                    MessageDanger = "Съедает краулинговый бюджет и снижает показатели качества сайта.",
                    MessageHowFix = "Устранить цикличный редирект, удалив цепочку редиректов и настроив корректный редирект на конечную страницу, отдающую код 2xx.",
                    Type = ContentAlertMessageType.Error
                }
            },
            {
                1502, new AlertMessageModel
                {
                    Title = "Множественные перенаправления",
                    Description = "Цепочка редиректов образуется, если один редирект ведет на другой редирект, а не сразу на конечную страницу.",
                    MessageDanger = "Съедает краулинговый бюджет и снижает качество сайта.",
                    MessageHowFix = "Устранить цепочку редиректов, настроив редирект сразу на конечную страницу.",
                    Type = ContentAlertMessageType.Error
                }
            },

            // Canonical
            {
                1070, new AlertMessageModel
                {
                    Title = "Canonical ссылается на редирект",
                    Description =
                        "Каноническим называется URL страницы, которую роботы считают главной среди нескольких ее вариантов на вашем сайте. \nЭлемент link с атрибутом canonical (также известный как канонический элемент) размещается в разделе head HTML-страницы и указывает, что контент с данной страницы также размещен на другой.",
                    MessageDanger = "Canonical должен указывать на страницу, отдающую код 2xx. Указывая на редирект, вы зря расходуете краулинговый бюджет.",
                    MessageHowFix = "Заменить элемент link аттрибута canonical на ссылку, отдающую код 2xx.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1071, new AlertMessageModel
                {
                    Title = "Canonical ссылается на страницу с ошибкой 4xx",
                    Description =
                        "Каноническим называется URL страницы, которую роботы считают главной среди нескольких ее вариантов на вашем сайте. \nЭлемент link с атрибутом canonical (также известный как канонический элемент) размещается в разделе head HTML-страницы и указывает, что контент с данной страницы также размещен на другой.",
                    MessageDanger = "Canonical должен указывать на страницу, отдающую код 2xx. Указывая на битую страницу, вы зря расходуете краулинговый бюджет.",
                    MessageHowFix = "Заменить элемент link аттрибута canonical на ссылку, отдающую код 2xx.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1072, new AlertMessageModel
                {
                    Title = "Canonical указывает на другой canonical",
                    Description =
                        "Каноническим называется URL страницы, которую роботы считают главной среди нескольких ее вариантов на вашем сайте. \\nЭлемент link с атрибутом canonical (также известный как канонический элемент) размещается в разделе head HTML-страницы и указывает, что контент с данной страницы также размещен на другой.",
                    MessageDanger = "Canonical должен указывать на страницу, отдающую код 2xx. Указывая на неканоничную страницу, вы зря расходуете краулинговый бюджет, посылаете вводящий в заблуждение сигнал поисковым системам.",
                    MessageHowFix = "Заменить элемент link аттрибута canonical на ссылку, отдающую код 2xx, являющуюся главной версией страницы.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1073, new AlertMessageModel
                {
                    Title = "Canonical указывает на другой домен (сайт)",
                    Description =
                        "Каноническим называется URL страницы, которую роботы считают главной среди нескольких ее вариантов на вашем домене (сайте). \\nЭлемент link с атрибутом canonical (также известный как канонический элемент) размещается в разделе head HTML-страницы и указывает, что контент с данной страницы также размещен на другой.",
                    MessageDanger = "Canincal не может указывать на чужой домен, это является технической ошибкой. Поисковики не примут во внимание подобное правило",
                    MessageHowFix = "Заменить элемент link аттрибута canonical на ссылку вашего сайта (расположенную на вашем домене), отдающую код 2xx.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1074, new AlertMessageModel
                {
                    Title = "Canonical указывает на страницу с идентичностью контента\u00A0менее\u00A080%",
                    Description =
                        "Атрибут rel=canonical тега <link> сообщает поисковой системе, что некоторые страницы сайта являются одинаковыми, несмотря на разные URL-адреса.",
                    MessageDanger = "Если контент канонической страницы и ее копий разнится, это вводит поисковые системы в заблуждение.",
                    MessageHowFix = "Используйте иной способ устранения дубля, например, с помощью редиректа.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1075, new AlertMessageModel
                {
                    Title = "Canonical указывает на страницу которая менее информативна",
                    Description = "Каноническим называется URL страницы, которую роботы считают главной среди нескольких ее вариантов на вашем домене (сайте). ",
                    MessageDanger = "Главная страница должна быть более информативной,чем ее копии.",
                    MessageHowFix = "Изменить каноническую страницу.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1076, new AlertMessageModel
                {
                    Title = "Несколько canonical на странице",
                    Description = "Атрибут rel=\"canonical\" позволяет указать роботу страницу, предпочитаемую для показа в результатах поиска или канонический адрес страницы.",
                    MessageDanger = "Робот Яндекса не учтет канонический адрес, если указано несколько канонических адресов.",
                    MessageHowFix = "Указывайте только один канонический адрес для страницы.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1077, new AlertMessageModel
                {
                    Title = "Canonical содержит относительную ссылку",
                    Description = "Атрибут rel=\"canonical\" позволяет указать роботу страницу, предпочитаемую для показа в результатах поиска или канонический адрес страницы.",
                    MessageDanger =
                        "Яндекс и Google рекомендуют в качестве канонического адреса задавать абсолютный путь, например http://example.com/page/.",
                    MessageHowFix = "Используйте только абсолютные ссылки для атрибута rel=\"canonical\".",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1078, new AlertMessageModel
                {
                    Title = "Ссылка canonical не ЧПУ",
                    Description = "Атрибут rel=\"canonical\" позволяет указать роботу страницу, предпочитаемую для показа в результатах поиска или канонический адрес страницы.",
                    MessageDanger =
                        "Если в качестве канонического адреса, указан технический адрес страницы, это может привести к снижению приоритета индексации или игнорированию атрибута. Использование символа # (якоря) в теге rel=\"canonical\" (например, <link rel=\"canonical\" href=\"site.com/page#section\" />), а также символа ? тоже не рекомендуется.",
                    MessageHowFix =
                        "Указывайте для rel=\"canonical\" ЧПУ ссылки (человекопонятные) вместо технических адресов страниц. При наличии якорей или прочих неосновных версий страницы, например страниц пагинации, стоит указывать основной адрес страницы.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1079, new AlertMessageModel
                {
                    Title = "Canonical ведет на страницу, закрытую от индексации",
                    Description = "Атрибут rel=\"canonical\" позволяет указать роботу страницу, предпочитаемую для показа в результатах поиска или канонический адрес страницы.",
                    MessageDanger =
                        "Если rel=\"canonical\" ведет на закрытую от индексации страницу, поисковый робот получает противоречивые сигналы. Это может привести к игнорированию атрибута и выбору другого канонического адреса страницы. В худшем случае страница с таким rel=\"canonical\" будет удалена из индекса.",
                    MessageHowFix =
                        "Проверьте, чтобы страница, указанная в rel=\"canonical\", отдавала код 200 и была открыта для индексации: нет запрета на сканирование в файле robots.txt, нет запрещающего мета-тега noindex.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            // Канонические END

            // Sitemap
            {
                1100, new AlertMessageModel
                {
                    Title = "Ссылки карты сайта указывают на страницы других ресурсов",
                    Description =
                        "Sitemap (карта сайта) — это XML-файл со ссылками на страницы сайта, который сообщает поисковым системам об актуальной структуре сайта.",
                    MessageDanger = "Карта сайта может содержать только ссылки, принадлежащие текущему веб-ресурсу. Карта не должна содержать внешние ссылки.",
                    MessageHowFix = "Удалить ссылки, указывающие на другие ресурсы, из карты сайта.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1101, new AlertMessageModel
                {
                    Title = "Ссылки карты сайта указывают на несуществующие страницы",
                    Description =
                        "Sitemap (карта сайта) — это XML-файл со ссылками на страницы сайта, который сообщает поисковым системам об актуальной структуре сайта. ",
                    MessageDanger =
                        "Указывая на несуществующие страницы, вы вводите поисковые системы в заблуждение, из-за чего поисковые роботы могут начать игнорировать вашу карту сайта.",
                    MessageHowFix = "Формируйте карту сайта только из канонических URL, принадлежащих вашему веб-ресурсу и доступных для индексации поисковыми системами.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1102, new AlertMessageModel
                {
                    Title = "Ссылки карты сайта указывают на страницы закрытые от индексирования",
                    Description =
                        "Sitemap (карта сайта) — это XML-файл со ссылками на страницы сайта, который сообщает поисковым системам об актуальной структуре сайта.",
                    MessageDanger =
                        "Карта сайта - путеводитель для поисковых роботов по сайту. \nУказывая на страницы, закрытые от индексации, вы зря распоходуете краулинговый бюджет и вводите поисковые системы в заблуждение.",
                    MessageHowFix = "Формируйте карту сайта только из канонических URL, принадлежащих вашему веб-ресурсу и доступных для индексации поисковыми системами.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1103, new AlertMessageModel
                {
                    Title = "Ссылки в карте сайта не абсолютные",
                    Description =
                        "Абсолютная ссылка - это ссылка, указывающая на полный путь страницы.",
                    MessageDanger =
                        "Для корректного отображения ссылок в соцсетях необходимо использовать в Open Graph абсолютные URL-адреса (https://site.ru).",
                    MessageHowFix = "Используйте в og:image и og:url только абсолютные ссылки.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1104, new AlertMessageModel
                {
                    Title = "Карта сайда закрыта от индексации",
                    Description =
                        "Sitemap (карта сайта) — это XML-файл со ссылками на страницы сайта, который сообщает поисковым системам об актуальной структуре сайта. ",
                    MessageDanger =
                        "Если карта сайта закрыта от индексации, поисковые системы не смогут обработать файл и получить актуальные данные.",
                    MessageHowFix =
                        "Убедитесь, что карта сайта открыта для индексации поисковыми роботами и отдает код 200.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1105, new AlertMessageModel
                {
                    Title = "Ссылки в карте сайта не должны быть редиректами",
                    Description =
                        "Карта сайта сообщает поисковым системам об актуальной структуре сайта и актуальных URL-адресах.",
                    MessageDanger =
                        "Редиректы в карте сайта - это ошибка оптимизации. Указывая в карте сайта редиректы, вы замедляете индексацию и впустую расходуете краулинговый бюджет.",
                    MessageHowFix = "Указывайте в карте сайта только URL-адреса, отдающие код 200.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            // Sitemap END
            {
                1150, new AlertMessageModel
                {
                    Title = "Дубли страницы",
                    Description =
                        "Дубли — это страницы сайта с одинаковым или практически полностью совпадающим контентом, с идентичностью более 80%. Наличие таких страниц может негативно сказаться на взаимодействии сайта с поисковой системой.",
                    MessageDanger =
                        "Дубли являются технической ошибкой и впустую расходуют краулинговый бюджет. \nВысокий процент внутреннего дублирования может привести к понижению позиций сайта в поисковой выдаче или даже к наложению на сайт санций поисковых систем.",
                    MessageHowFix =
                        "Устанить дубль подходящим способом. \nНапример, мусорные страницы, не обладающие ценностью для пользователя и возникшие из-за технической ошибки, стоит закрыть от индексации с помощью файла robots.txt или тега meta-robots. \nСтраницы с идентичным контентом можно склеить одним из способов: \n1) Использовать диоективу clean-param (например, для utm-меток) \n2) Установить 301-редирект с одной дублирующей страницы на другую \n3) Установить аттрибут rel=canonical для страниц со схожим содержимым, обозначив главную. ",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                1151, new AlertMessageModel
                {
                    Title = "На страницах менее 500 символов",
                    Description =
                        "Страницы с малым количеством контента не несут пользы для пользователя. Потенциально могут быть дублями иных страниц сайта.",
                    MessageDanger =
                        "Важно сохранять сайт интересным и полезным для пользователей. Этот фактор становится все более значимым для поисковых систем.",
                    MessageHowFix = "Переписать контент, наполнить страницу новым уникальным контентом. \nСкрыть от индексации, если страница является мусорной. Склеить, если является дублем.",
                    Type = ContentAlertMessageType.Warning
                }
            },


            #endregion

            #region 10000-10300 -- Ошибки OpenGraph

            // Основы OpenGraph
            {
                10000, new AlertMessageModel
                {
                    Title = "Микроразметка не найдена",
                    Description = "Микроразметка Open Graph отвечает за то, как страница отображается в соцсетях и мессенджерах. \nС ее помощью можно задать текстово-графический анонс или превью, которое будет отображается при добавлении ссылки на сайт в социальную сеть.",
                    MessageDanger = "Если микроразметка отсутствует, социальные сети не распознают содержимое страницы и отобразят ссылку без превью содержимого страницы.",
                    MessageHowFix = "Настроить микроразметку, расположив ее в секции <head> страницы и заполнив обязательные мета-теги: og:title, og:type, og:image, og:url. ",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10010, new AlertMessageModel
                {
                    Title = "og:type отсутствует или пустой",
                    Description = "og:type — тип объекта, например, website (сайт) или video.movie (фильм). Если у вас несколько объектов на странице, выберите один из них (главный). В зависимости от типа можно указать дополнительные свойства.",
                    MessageDanger = "og:type является основным или обязательным мета-тегом микроразметки Open Graph. Его отстутствие является технической ошибкой.",
                    MessageHowFix = "Необходимо указать тип передаваемой соцсетям информации. Например, для сайта это website, для статьи - article.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10011, new AlertMessageModel
                {
                    Title = "og:type неизвестный тип",
                    Description = "og:type — тип объекта, например, website (сайт) или video.movie (фильм). Если у вас несколько объектов на странице, выберите один из них (главный). В зависимости от типа можно указать дополнительные свойства.",
                    MessageDanger = "Если og:type указан некорректно, соцсети могут неправильно распознать содержимое страницы.",
                    MessageHowFix =
                        "Необходимо указать корректный og:type. \nСуществует несколько разрешенных типов og:type, например, для сайта это website, для статьи - article. Полный список: https://ogp.me/.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10020, new AlertMessageModel
                {
                    Title = "og:title отсутствует или пустой",
                    Description = "og:title - название объекта или страницы, чье содержимое передается соцсетям.",
                    MessageDanger = "og:title является основным или обязательным тегом микроразметки Open Graph. Его отсутствие является технической ошибкой.",
                    MessageHowFix = "Необходимо указать название объекта или страницы. Например: Руководство пользователя FriendlySpider.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10021, new AlertMessageModel
                {
                    Title = "og:title больше 60 знаков",
                    Description = "og:title - название объекта или страницы, чье содержимое передается соцсетям.",
                    MessageDanger = "Если название слишком длинное, соцсети могут его не отображать полностью/обрезать.",
                    MessageHowFix = "Укажите краткое название внутри тега og:title от 30 до 60 символов.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10030, new AlertMessageModel
                {
                    Title = "og:description больше 160 знаков",
                    Description = "og:description — текст краткого описания страницы или статьи (анонса).",
                    MessageDanger = "Слишком длинное описание обрезается соцсетями. Лучше придерживаться краткого описания-анонса.",
                    MessageHowFix = "Указать краткое, понятное описание для объекта/страницы.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10040, new AlertMessageModel
                {
                    Title = "og:url отсутствует или пустой",
                    Description = "og:url передает соцсетям URL размечаемого объекта, например страницы.",
                    MessageDanger = "og:url - основной или обязательный тег микроразметки Open Graph. При его отсутствии значение будет взято из канонической ссылки.",
                    MessageHowFix = "Указать корректный URL страницы с кодом 200. ",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10041, new AlertMessageModel
                {
                    Title = "og:url содержит не URL",
                    Description = "og:url передает соцсетям URL размечаемого объекта, например страницы.",
                    MessageDanger = "og:url может содержать только URL.",
                    MessageHowFix = "Указать корректный  URL страницы с кодом 200. ",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10042, new AlertMessageModel
                {
                    Title = "og:url страница не доступна",
                    Description = "og:url передает соцсетям URL размечаемого объекта, например страницы.",
                    MessageDanger = "og:url должен содержать корректную каноническую ссылку, доступную для перехода.",
                    MessageHowFix = "Указать корректный URL страницы с кодом 200. ",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10043, new AlertMessageModel
                {
                    Title = "og:url ссылается не на веб-страницу",
                    Description = "og:url передает соцсетям URL размечаемого объекта, например страницы.",
                    MessageDanger = "Некорректно указывать ссылки на файлы внутри тега og:url.",
                    MessageHowFix = "Укажите корректный URL для страницы. Если же вы, например, хотели применить разметку к видеоматериалу, используйте тег og:video.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10050, new AlertMessageModel
                {
                    Title = "og:locale некорректный формат значения",
                    Description = "og:locale – задает языковые данные для страницы в формате язык_страна." + "Например, ru_RU.",
                    MessageDanger = "og:locale не является обязательным тегом микроразметки OpenGraph, однако его некорретное использование является технической ошибкой.",
                    MessageHowFix = "Укажите корректное значение. Для России это ru_RU",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10055, new AlertMessageModel
                {
                    Title = "og:locale:alternate некорректный формат значения",
                    Description = "og:locale:alternate — массив дополнительных языков, на которых доступно описание объекта.",
                    MessageDanger = "og:locale:alternate не является обязательным тегом микроразметки OpenGraph, однако его некорретное использование является технической ошибкой.",
                    MessageHowFix = "Укажите корректное значение, например, en_GB.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },

            // Разметка ИЗОБРАЖЕНИЙ Open Graph
            {
                10100, new AlertMessageModel
                {
                    Title = "og:image отсутствует или пустой",
                    Description = "og:image - URL изображения, описывающего объект.",
                    MessageDanger = "og:image является основным или обязательным тегом микроразметки Open Graph. При его отсутствии не будет подтягиваться картинка для анонса в соцсетях.",
                    MessageHowFix = "Укажите корректный URL изображения с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10101, new AlertMessageModel
                {
                    Title = "og:image некорректная ссылка",
                    Description = "og:image - URL изображения, описывающего объект.",
                    MessageDanger = "og:image является основным или обязательным тегом микроразметки Open Graph. При ошибке в значении тега, соцсети не смогут отобразить нужное изображение.",
                    MessageHowFix = "Укажите корректный URL изображения с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10102, new AlertMessageModel
                {
                    Title = "og:image изображение недоступно",
                    Description = "og:image - URL изображения, описывающего объект.",
                    MessageDanger = "og:image является основным или обязательным тегом микроразметки Open Graph. При ошибке в значении тега, соцсети не смогут отобразить нужное изображение.",
                    MessageHowFix = "Укажите корректный URL изображения с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10103, new AlertMessageModel
                {
                    Title = "og:image ссылка ведет не на изображение",
                    Description = "og:image - URL изображения, описывающего объект.",
                    MessageDanger = "Тег og:image может содержать только ссылку на изображение в поддерживаемых форматах. Иное значение поля является технической ошибкой.",
                    MessageHowFix = "Укажите корректный URL изображения с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10104, new AlertMessageModel
                {
                    Title = "og:image размер изображения не соответствует заявленому",
                    Description = "og:image может содержать дополнительные метаданные: og:image:width и og:image:height.",
                    MessageDanger = "Если изображение не соответствует указанным параметрам, оно может некорректно отображаться в превью.",
                    MessageHowFix = "Указывайте реальные параметры изображения.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10105, new AlertMessageModel
                {
                    Title = "og:image Размеры изображения не соотсветствуют рекомендуемым",
                    Description = "Рекомендуемые размеры изображения: 1200px x 630px (рекомендуемые от разработчика микроразметрки); минимальные: 600px x 315px",
                    MessageDanger = "Все соцсети имеют свои рекомендуемые параметры для изображений в превью. Вы можете указывать те, которые рекомендуются соцсетью, которая для вас наиболее приоритетна.",
                    MessageHowFix = "Укажите корректные параметры изображения.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10110, new AlertMessageModel
                {
                    Title = "og:image:secure_url некорректная ссылка",
                    Description = "og:image:secure_url - дополнительный URL, если страница открывается по протоколу HTTPS.",
                    MessageDanger = "При ошибке в значении тега, соцсети не смогут отобразить нужное изображение.",
                    MessageHowFix = "Укажите корректный URL изображения с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10111, new AlertMessageModel
                {
                    Title = "og:image:secure_url не https",
                    Description = "og:image:secure_url дополнительный URL, если страница открывается по протоколу HTTPS.",
                    MessageDanger = "При ошибке в значении тега, соцсети не смогут отобразить нужное изображение.",
                    MessageHowFix = "Укажите корректный URL изображения с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10112, new AlertMessageModel
                {
                    Title = "og:image:secure_url изображение недоступно",
                    Description = "og:image:secure_url дополнительный URL, если страница открывается по протоколу HTTPS.",
                    MessageDanger = "При ошибке в значении тега, соцсети не смогут отобразить нужное изображение.",
                    MessageHowFix = "Укажите корректный URL изображения с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10113, new AlertMessageModel
                {
                    Title = "og:image:secure_url ссылка ведет не на изображение",
                    Description = "og:image:secure_url дополнительный URL, если страница открывается по протоколу HTTPS.",
                    MessageDanger = "При ошибке в значении тега, соцсети не смогут отобразить нужное изображение.",
                    MessageHowFix = "Укажите корректный URL изображения с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10114, new AlertMessageModel
                {
                    Title = "og:image:secure_url размер изображения не соответствует заявленому",
                    Description = "og:image может содержать дополнительные метаданные: og:image:width и og:image:height.",
                    MessageDanger = "Если изображение не соответствует указанным параметрам, оно может некорректно отображаться в превью.",
                    MessageHowFix = "Укажите корректные параметры изображения.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10115, new AlertMessageModel
                {
                    Title = "og:image:secure_url Рекомендуемые размеры изображения: 1200px x 630px; минимальные: 600px x 315px",
                    Description = "Рекомендуемые размеры изображения: 1200px x 630px (рекомендуемые от разработчика микроразметрки); минимальные: 600px x 315px",
                    MessageDanger = "Все соцсети имеют свои рекомендуемые параметры для изображений в превью. Вы можете указывать те, которые рекомендуются соцсетью, которая для вас наиболее приоритетна.",
                    MessageHowFix = "Укажите корректные параметры изображения.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10120, new AlertMessageModel
                {
                    Title = "og:image:type не верно указан тип изображения",
                    Description = "og:image:type - MIME-тип изображения.",
                    MessageDanger = "Например, тип для изображения формата jpeg указывается так: image/jpeg",
                    MessageHowFix = "Укажите тип изображения соответственно стандартам MIME.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10121, new AlertMessageModel
                {
                    Title = "og:image:type не совпадает с типом (og:image) изображения",
                    Description = "og:image:type - MIME-тип изображения.",
                    MessageDanger = "MIME-тип изображения указанный в теге должен совпадать с типом изображения (например, jpeg = image/jpeg)",
                    MessageHowFix = "Укажите корректный MIME-тип изображения.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10122, new AlertMessageModel
                {
                    Title = "og:image:type не совпадает с типом (og:image:secure_url) изображения",
                    Description = "og:image:type - MIME-тип изображения.",
                    MessageDanger = "MIME-тип изображения указанный в теге должен совпадать с типом изображения по указанной ссылке.",
                    MessageHowFix = "Укажите корректный MIME-тип изображения.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10130, new AlertMessageModel
                {
                    Title = "og:image:height отсутствует",
                    Description = "og:image:height - необязательный к указанию мета-тег миркоразметки Open Graph, указывающий высоту изображения.",
                    MessageDanger = "Однако для корректного отображения изображения в превью соцсетей, рекомендуется указывать параметры изображения в соответствии со стандартами.",
                    MessageHowFix = "Укажите высоту изображения в пикселях.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10131, new AlertMessageModel
                {
                    Title = "og:image:width отсутствует",
                    Description = "og:image:width - необязательный к указанию мета-тег миркоразметки Open Graph, указывающий ширину изображения.",
                    MessageDanger = "Однако для корректного отображения изображения в превью соцсетей, рекомендуется указывать параметры изображения в соответствии со стандартами.",
                    MessageHowFix = "Укажите ширину изображения в пикселях.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10132, new AlertMessageModel
                {
                    Title = "og:image:height некорректное значение",
                    Description = "og:image:height - необязательный к указанию мета-тег миркоразметки Open Graph, указывающий высоту изображения",
                    MessageDanger = "Однако при его использовании необходимо указывать корректное значение, соответствующее высоте изображения.",
                    MessageHowFix = "Исправить техническую ошибку, указав действительное значение по высоте изображения, например: 600.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10133, new AlertMessageModel
                {
                    Title = "og:image:width некорректное значение",
                    Description = "og:image:width - необязательный к указанию мета-тег миркоразметки Open Graph, указывающий ширину изображения.",
                    MessageDanger = "Однако при его использовании необходимо указывать корректное значение, соответствующее ширине изображения.",
                    MessageHowFix = "Исправить техническую ошибку, указав действительное значение по ширине изображения, например: 1200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },

            // Видео
            {
                10200, new AlertMessageModel
                {
                    Title = "og:video отсутствует или пустой",
                    Description = "og:video - путь к видеоплееру или файлу.",
                    MessageDanger = "og:video должен содержать ссылку на видео, отдающую код 200. Без нее соцсети не выведут видео в превью.",
                    MessageHowFix = "Укажите ссылку на видео с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10201, new AlertMessageModel
                {
                    Title = "og:video некорректная ссылка",
                    Description = "og:video - путь к видеоплееру или файлу.",
                    MessageDanger = "og:video должен содержать ссылку на видео, отдающую код 200. Без нее соцсети не выведут видео в превью.",
                    MessageHowFix = "Укажите ссылку на видео с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10202, new AlertMessageModel
                {
                    Title = "og:video видео файл недоступен",
                    Description = "og:video - путь к видеоплееру или файлу",
                    MessageDanger = "og:video должен содержать ссылку на видео, отдающую код 200. Без нее соцсети не выведут видео в превью.",
                    MessageHowFix = "Укажите ссылку на видео с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10203, new AlertMessageModel
                {
                    Title = "og:video ссылка ведет не на видеофайл",
                    Description = "og:video - путь к видеоплееру или файлу",
                    MessageDanger = "og:video должен содержать ссылку на видео, отдающую код 200. Без нее соцсети не выведут видео в превью.",
                    MessageHowFix = "Укажите ссылку на видео с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10210, new AlertMessageModel
                {
                    Title = "og:video:secure_url некорректная ссылка",
                    Description = "og:video - путь к видеоплееру или файлу",
                    MessageDanger = "og:video должен содержать ссылку на видео, отдающую код 200. Без нее соцсети не выведут видео в превью.",
                    MessageHowFix = "Укажите ссылку на видео с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10211, new AlertMessageModel
                {
                    Title = "og:video:secure_url ссылка не https",
                    Description = "og:video:secure_url - дополнительный URL, если видео открывается по протоколу HTTPS.",
                    MessageDanger = "og:video:secure_url должен содержать ссылку типа https, иное - техническая ошибка.",
                    MessageHowFix = "Укажите корректный URL видео с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10212, new AlertMessageModel
                {
                    Title = "og:video:secure_url видео файл недоступен",
                    Description = "og:video:secure_url - дополнительный URL, если видео открывается по протоколу HTTPS.",
                    MessageDanger = "og:video:secure_url должен содержать ссылку на видео, отдающую код 200. Без нее соцсети не выведут видео в превью.",
                    MessageHowFix = "Укажите корректный URL видео с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10213, new AlertMessageModel
                {
                    Title = "og:video:secure_url ссылка ведет не на видео файл",
                    Description = "og:video:secure_url - дополнительный URL, если видео открывается по протоколу HTTPS.",
                    MessageDanger = "og:video:secure_url должен содержать ссылку на видео, отдающую код 200. Без нее соцсети не выведут видео в превью.",
                    MessageHowFix = "Укажите корректный URL видео с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10220, new AlertMessageModel
                {
                    Title = "og:video:type не верно указан тип видеофайла",
                    Description = "og:video:type — формат ролика.",
                    MessageDanger = "og:video:type должен содержать корректный тип видеофайла. ",
                    MessageHowFix = "Укажите корректный тип в соотсветствии с типом видеофайла и рекомендуемыми стандартами.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10221, new AlertMessageModel
                {
                    Title = "og:video:type не совпадает с типом (og:video) видеофайла",
                    Description = "og:video:type — формат ролика. ",
                    MessageDanger = "Формат видео, указанный в теге type должен совпадать с типом видеофайла.",
                    MessageHowFix = "Укажите корректный формат.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10222, new AlertMessageModel
                {
                    Title = "og:video:type не совпадает с типом (og:video:secure_url) видеофайла",
                    Description = "og:video:type — формат ролика. ",
                    MessageDanger = "Формат видео, указанный в теге type должен совпадать с типом видеофайла.",
                    MessageHowFix = "Укажите корректный формат.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10230, new AlertMessageModel
                {
                    Title = "og:video:height отсутствует или пустой",
                    Description = "og:video:height. Высота видео в пикселях.",
                    MessageDanger = "Это обязательное свойство для видео.",
                    MessageHowFix = "Укажите высоту видео в пикселях.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10231, new AlertMessageModel
                {
                    Title = "og:video:width отсутствует или пустой",
                    Description = "og:video:width. Ширина видео в пикселях.",
                    MessageDanger = "Это обязательное свойство для видео.",
                    MessageHowFix = "Укажите ширину видео в пикселях.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10232, new AlertMessageModel
                {
                    Title = "og:video:height некорректное значение",
                    Description = "og:video:height. Высота видео в пикселях.",
                    MessageDanger = "Это обязательное свойство для видео.",
                    MessageHowFix = "Укажите высоту видео в пикселях.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10233, new AlertMessageModel
                {
                    Title = "og:video:width некорректное значение",
                    Description = "og:video:width. Ширина видео в пикселях.",
                    MessageDanger = "Это обязательное свойство для видео.",
                    MessageHowFix = "Укажите ширину видео в пикселях.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },

            // Аудио
            {
                10300, new AlertMessageModel
                {
                    Title = "og:audio отсутствует или пустой",
                    Description = "og:audio — URL звукового файла, который относится к описываемому объекту.",
                    MessageDanger = "og:audio обязательный тег при разметке аудиофайла для соцсетей. Он должен содержать корректную ссылку на аудиофайл, отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10301, new AlertMessageModel
                {
                    Title = "og:audio некорректная ссылка",
                    Description = "og:audio — URL звукового файла, который относится к описываемому объекту.",
                    MessageDanger = "og:audio обязательный тег при разметке аудиофайла для соцсетей. Он должен содержать корректную ссылку на аудиофайл, отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10302, new AlertMessageModel
                {
                    Title = "og:audio аудиофайл недоступен",
                    Description = "og:audio — URL звукового файла, который относится к описываемому объекту.",
                    MessageDanger = "og:audio обязательный тег при разметке аудиофайла для соцсетей. Он должен содержать корректную ссылку на аудиофайл, отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10303, new AlertMessageModel
                {
                    Title = "og:audio ссылка ведет не на аудиофайл",
                    Description = "og:audio — URL звукового файла, который относится к описываемому объекту.",
                    MessageDanger = "og:audio обязательный тег при разметке аудиофайла для соцсетей. Он должен содержать корректную ссылку на аудиофайл, отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL с кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10310, new AlertMessageModel
                {
                    Title = "og:audio:secure_url некорректная ссылка",
                    Description = "og:audio:secure_url — URL звукового файла с протоколом HTTPS, который относится к описываемому объекту.",
                    MessageDanger = "og:audio:secure_url должен содержать корректную ссылку на аудиофайл типа HTTPS - отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL аудио с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10311, new AlertMessageModel
                {
                    Title = "og:audio:secure_url ссылка должна быть https",
                    Description = "og:audio:secure_url — URL звукового файла с протоколом HTTPS, который относится к описываемому объекту.",
                    MessageDanger = "og:audio:secure_url должен содержать корректную ссылку на аудиофайл типа HTTPS - отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL аудио с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10312, new AlertMessageModel
                {
                    Title = "og:audio:secure_url аудио файл недоступен",
                    Description = "og:audio:secure_url — URL звукового файла с протоколом HTTPS, который относится к описываемому объекту.",
                    MessageDanger = "og:audio:secure_url должен содержать корректную ссылку на аудиофайл типа HTTPS - отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL аудио с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10313, new AlertMessageModel
                {
                    Title = "og:audio:secure_url ссылка ведет не на аудио файл",
                    Description = "og:audio:secure_url — URL звукового файла с протоколом HTTPS, который относится к описываемому объекту.",
                    MessageDanger = "og:audio:secure_url должен содержать корректную ссылку на аудиофайл типа HTTPS - отдающую код 200.",
                    MessageHowFix = "Укажите корректный URL аудио с протоколом https и кодом 200.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10320, new AlertMessageModel
                {
                    Title = "og:audio:type не верно указан тип аудио файла",
                    Description = "og:audio:type - тип аудифайла. ",
                    MessageDanger = "Формат аудио, указанный в теге type должен совпадать с типом аудиофайла.",
                    MessageHowFix = "Укажите корректный тип аудиофайла.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10321, new AlertMessageModel
                {
                    Title = "og:audio:type не совпадает с типом (og:audio) аудио файла",
                    Description = "og:audio:type - тип аудифайла. ",
                    MessageDanger = "Формат аудио, указанный в теге type должен совпадать с типом аудиофайла.",
                    MessageHowFix = "Укажите корректный тип аудиофайла.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },
            {
                10322, new AlertMessageModel
                {
                    Title = "og:audio:type не совпадает с типом (og:audio:secure_url) аудио файла",
                    Description = "og:audio:type - тип аудифайла. ",
                    MessageDanger = "Формат аудио, указанный в теге type должен совпадать с типом аудиофайла.",
                    MessageHowFix = "Укажите корректный тип аудиофайла.",
                    Type = ContentAlertMessageType.OpenGraph
                }
            },

            #endregion

            #region 5000-6000 -- Технические ошибки ТЕСТОВЫЕ

            {
                5000, new AlertMessageModel
                {
                    Title = "Долгий ответ сервера (Time to First Byte)",
                    Description = "Долгий ответ сервера (Time to First Byte) — это задержка более 1 секунды между запросом пользователя и получением первого байта данных.",
                    MessageDanger =
                        "Долгий ответ сервера негативно влияет на продвижение и поведенческие факторы сайта, в частности на показатель отказов. Особенный вред данная ошибка может нанести продвижению в Google.",
                    MessageHowFix =
                        "Долгий ответ сервера может быть вызван различными факторами. Первое, что рекомендуется проверить, это наличие кэширование у сайта, оптимизировать базу данных и скрипты, проверить мощность сервера, увеличить тариф или сменить хостинг при наличии проблем.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                5001, new AlertMessageModel
                {
                    Title = "Висячие узлы (страницы без внутренних ссылок)",
                    Description = "Висячий узел обозначает страницу, получающую ссылочный вес, но не передающую его дальше другим страницам.",
                    MessageDanger = "Входящий на висячий узел (страницу без внутренних ссылок) вес попросту «сжигается» без пользы для продвижения.",
                    MessageHowFix = "Необходимо не забывать про перелинковку и проставлять внутренние ссылки.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                5002, new AlertMessageModel
                {
                    Title = "Ссылки с http протоколом",
                    Description = "Сайты не обязаны работать исключительно по HTTPS-протоколу, однако именно он обеспечивает защиту передаваемых данных.",
                    MessageDanger = "Если Вы не установили протокол https, то перед входом на ваш сайт может появляться сообщение о небезопасном соединении.",
                    MessageHowFix = "1) приобрести и установить ssl-сертификат на сайт 2) настроить единый 301 редирект для ссылок с протоколом http на https.",
                    Type = ContentAlertMessageType.Recommendation
                }
            },
            {
                5003, new AlertMessageModel
                {
                    Title = "Не ЧПУ ссылки",
                    Description = "Не ЧПУ ссылки (нечеловекопонятные) – это ссылки, состоящие из набора случайных символов, цифр, знаков препинания и параметров базы данных (например, example.ru/index.php?id=123).",
                    MessageDanger = "Не ЧПУ ссылки плохо воспринимаются как пользователями, так и поисковыми системами, так как не отражают содержание страницы.",
                    MessageHowFix =
                        "Использовать только ЧПУ ссылки на сайте, понятные пользователю и отражающие суть страницы: ЧПУ на английском, ЧПУ кириллицей (для кириллических доменов типа сайт.рф) или транслит.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                5004, new AlertMessageModel
                {
                    Title = "Уровень вложенности > 6",
                    Description = "Уровень вложенности – это количество кликов с главной/стартовой страницы сайта до целевой страницы.",
                    MessageDanger =
                        "Уровень вложенности более 6 критически вреден для поискового продвижения. Поисковые роботы (Google, Яндекса) могут не проиндексировать такие страницы. Чем дальше целевая страница от главной, тем ниже вес страницы и ее авторитет. На глубокие страницы может не хватить времени на сканирование (crawl budget). К тому же, чем больше вложенность страницы, тем ниже вероятность, что пользователь дойдет до нее.",
                    MessageHowFix =
                        "Оптимальная структура для сайта — 3 уровня вложенности, для больших сайтов и интернет-магазинов допустимо 6-7 уровней. Рекомендуется придерживаться данных стандартов в структуре сайта.",
                    Type = ContentAlertMessageType.Warning
                }
            },
            {
                5005, new AlertMessageModel
                {
                    Title = "Недостаточная перелинковка",
                    Description = "Недостаточной перелинковка – это дефицит ссылок между страницами сайта.",
                    MessageDanger = "Отсутствие перелинковки затрудняет индексацию роботами и ухудшает навигацию сайта.",
                    MessageHowFix = "Рекомендуется настраивать внутреннюю перелинковку, чтобы количество входящих ссылок на страницу было не меньше 5.",
                    Type = ContentAlertMessageType.Warning
                }
            },

            # endregion

            #region 100000-110000 -- Технические ошибки ГЛОБАЛЬНЫЕ

            {
                100000, new AlertMessageModel
                {
                    Title = "Зеркала сайта с www и без доступны для индексации",
                    Description =
                        "Сайты, доступные как с префиксом www, так и без него, воспринимаются поисковыми системами как два разных домена. \n Так, при каноническом (главном) адресе example.ru, www.example.ru является его зеркалом или полной копией. ",
                    MessageDanger =
                        "Наличие зеркал главного сайта является грубой ошибкой. При данных условиях два сайта с идентичным контентом конкурируют между собой в поисковой выдаче, что может повлиять на видимость обоих ресурсов (главного и зеркала). \n Более того, поисковые системы могут при индексации ошибиться в выборе главного ресурса, а это может комплексно повлиять на продвижение сайта.",
                    MessageHowFix =
                        "Необходимо склеить зеркала сайта, настроив перманентный 301-редирект с копии/зеркала на главный ресурс. Так если ваш основной ресурс пишется без www, настройте редирект с адреса с www на главный сайт. \n Например, с www.example.ru переадресация должна идти на example.ru.",
                    Type = ContentAlertMessageType.Global
                }
            },
            {
                100001, new AlertMessageModel
                {
                    Title = "Зеркала сайта с www и без доступны для индексации",
                    Description =
                        "Сайты, доступные как с префиксом www, так и без него, воспринимаются поисковыми системами как два разных домена. \n Так, при каноническом (главном) адресе example.ru, www.example.ru является его зеркалом или полной копией.",
                    MessageDanger =
                        "Наличие зеркал главного сайта является грубой ошибкой. При данных условиях два сайта с идентичным контентом конкурируют между собой в поисковой выдаче, что может повлиять на видимость обоих ресурсов (главного и зеркала). \n Более того, поисковые системы могут при индексации ошибиться в выборе главного ресурса, а это может комплексно повлиять на продвижение сайта.",
                    MessageHowFix =
                        "Необходимо склеить зеркала сайта, настроив перманентный 301-редирект с копии/зеркала на главный ресурс. Так если ваш основной ресурс пишется без www, настройте редирект с адреса с www на главный сайт. \n Например, с www.example.ru переадресация должна идти на example.ru.",
                    Type = ContentAlertMessageType.Global
                }
            },
            {
                100002, new AlertMessageModel
                {
                    Title = "Доступны множественные слэшей в URL-адресе",
                    Description = "URL-адреса с двойным или множественными слэшами обычно появляются в результате технической ошибки или некорректных настроек сайта.",
                    MessageDanger = "Наличие множественных слэшей в URL-адресах сайта (например, https://example.ru///) является грубой ошибкой, так как такие адреса формируют 100%-ные дубли страниц.",
                    MessageHowFix = "Склеить технические дубли страниц, например, прописав соответствующее правило через файл htaccess.",
                    Type = ContentAlertMessageType.Global
                }
            },
            {
                100003, new AlertMessageModel
                {
                    Title = "Не настроен редирект с http на https",
                    Description = "Https-протокол обеспечивает безопасное соединение. Без данного протокола при переходе на сайт появляется сообщение о небезопасном соединении.",
                    MessageDanger = "Отсутствие перманентного редиректа с http на https является технической ошибкой, формирующей дубли, зеркала сайта.",
                    MessageHowFix = "Настройте 301 редирект для адресов с http на https.",
                    Type = ContentAlertMessageType.Global
                }
            },
            {
                100004, new AlertMessageModel
                {
                    Title = "Главная страница недоступна роботу",
                    Description = "Главная страница сайта должна всегда отдавать код 200 – стандартный HTTP-статус, означающий, что запрос к серверу выполнен успешно.",
                    MessageDanger = "Если главная страница недоступна для робота (ошибка 404, 500 и другие), это угрожает индексации сайта в целом.",
                    MessageHowFix =
                        "Следите, чтобы Главная страница сайта была всегда доступна для индексации роботами с помощью сервисов: FriendlySpider, Яндекс Вебмастер или других систем мониторинга.",
                    Type = ContentAlertMessageType.Global
                }
            },
            {
                100010, new AlertMessageModel
                {
                    Title = "robots.txt - не найден",
                    Description = "Файл robots.txt - один из основных инструментов SEO-специалиста, указывающий поисковым роботам правила индексации сайта. ",
                    MessageDanger = "Для поисковых систем важно наличие файла robots.txt на сайте. Его отсутствие может негативно влиять на качество и скорость индексирования страниц сайта.",
                    MessageHowFix = "Добавьте файл на сайт. Если вы не можете сделать это самостоятельно, обратитесь к хостинг-провайдеру или регистратору доменного имени.",
                    Type = ContentAlertMessageType.Global
                }
            },
            {
                100020, new AlertMessageModel
                {
                    Title = "sitemap.xml - не найден",
                    Description = "Файл Sitemap является вспомогательным инструментом при индексировании сайта, он позволяет регулярно сообщать роботу о появлении новых страниц на сайте.",
                    MessageDanger = "При отсутствии файла Sitemap роботу будет сложнее узнать о новых появившихся страницах сайта.",
                    MessageHowFix =
                        "Создайте файл Sitemap, воспользовавшись нашим бесплатным инструментом (вкладка Инструменты). Добавьте файл sitemap.xml на сайт.",
                    Type = ContentAlertMessageType.Global
                }
            },
            # endregion
        };

        // Freezing turns the catalog into a read-only lookup. Nothing writes to it after this
        // point, so every method can read it concurrently without locking.
        _alertDictionary = alertDictionary.ToFrozenDictionary();
    }
}
