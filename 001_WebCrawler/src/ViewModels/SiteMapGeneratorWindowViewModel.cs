/*
 * Backs the sitemap generator window. It turns the crawled project's internal HTML pages into a
 * tree of sitemap entries, filters them by robots rules and user exclude templates, and writes
 * sitemap XML files. The constructor starts Load on a background task; Load builds the entries,
 * links each one to its nearest ancestor page, sets levels and priorities, then runs ExecuteFilter
 * and clears IsLoad. Options live in SettingService.Settings.SiteMap, and most setters save
 * synchronously before they refilter, rebuild Url values or recompute priorities over the shared
 * Pages array. SaveCommand serializes the included pages to one sitemap.xml, or to numbered files
 * plus an index when there are more pages than MaxCountUrlInFile.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml.Serialization;
using WebCrawler.Extensions;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Models.Project;
using WebCrawler.Services;
using WebCrawler.Tools;
using WC.Utils;

namespace WebCrawler.ViewModels;

public class SiteMapGeneratorWindowViewModel : ObservableObject
{
    #region Services

    private readonly SettingService _settingService;
    private readonly ProjectService _projectService;

    #endregion

    #region Data

    /// <summary>
    /// Starts true, and Load sets IsLoad to false once Pages is built. When the project has no
    /// pages, the constructor returns before Load, so it stays true.
    /// </summary>
    private bool _isLoad = true;
    /// <summary>
    /// Exclude templates bound to the window. AddExcludeCommand, OnOffExcludeCommand and
    /// DeleteExcludeCommand copy the whole list back into settings after each change.
    /// </summary>
    public ObservableCollection<SettingSiteMapExcludeModel> Excludes { get; set; } = [];
    /// <summary>
    /// Flat array of every sitemap candidate, sorted by Path. The tree lives in each item's
    /// Children, while filtering, Url rebuilds and priority resets all loop over this array. It is
    /// replaced as a whole only at the end of Load.
    /// </summary>
    private GeneratorSiteMapItemModel[] Pages { get; set; } = [];

    public SiteMapGeneratorWindowViewModel(SettingService settingService, ProjectService projectService,
        RobotsService robotsService)
    {
        _settingService = settingService;
        _projectService = projectService;

        // Without crawled pages nothing is loaded: Excludes stays empty, RobotsUserAgents is not
        // rebuilt and IsLoad stays true.
        if (_projectService.Project.Pages == null) return;

        if (_settingService.Settings.SiteMap.Excludes is { Count: > 0 })
            Excludes = new ObservableCollection<SettingSiteMapExcludeModel>(_settingService.Settings.SiteMap.Excludes);
        // Load runs on a background task. The RobotsUserAgents assignment below, whose setter
        // saves settings and calls ExecuteFilter, can therefore filter before Pages is filled;
        // Load filters again when it finishes.
        Load();

        // Names of the user agents checked in saved settings, used to keep their check state when
        // the list is rebuilt from the current robots data. Saved agents that are no longer in the
        // robots data are dropped.
        var selectedUserAgents = _settingService.Settings.SiteMap.RobotsUserAgents?
            .Where(x => x.IsChecked)
            .Select(x => x.Content.ToString() ?? string.Empty)
            .ToHashSet();
        // With no saved selection, every agent starts unchecked.
        if (selectedUserAgents is { Count: > 0 })
            RobotsUserAgents = robotsService.Robots.UserAgents
                .Select(x => new CheckBoxModel { Content = x.Name, IsChecked = selectedUserAgents.Contains(x.Name) })
                .ToArray();
        else
            RobotsUserAgents = robotsService.Robots.UserAgents
                .Select(x => new CheckBoxModel { Content = x.Name, IsChecked = false }).ToArray();
    }

    private void Load()
    {
        Task.Run(() =>
        {
            var hashTool = new HashTool();
            // Only internal text/html pages with a 2xx or 403 status become entries. For
            // UrlNormalized "/blog/post?id=5" this gives Path "/blog/post", Query "?id=5",
            // PathSegmentsHashCode [17, hash("blog"), hash("post")], and Url "/blog/post/?id=5"
            // when AddSlashToEndAddress is on. No slash is added for "/" or for a path with an
            // extension such as "/file.pdf". Empty segments are dropped, so "/blog//post/" gives
            // the same Path. Every hash array starts with 17, so "/" yields [17] and the array
            // length is the segment count plus one.
            var pages = _projectService.Project.Pages?
                .Where(x => x.IsInternal && x is { ContentType: "text/html", StatusCode: >= 200 and (< 300 or 403) })
                .Select(x => new GeneratorSiteMapItemModel
                {
                    Id = x.Id,
                    RobotsRulesProhibitsIndexing = x.RobotsRulesProhibitsIndexing?.Keys.ToArray(),
                    IsXRobotsTagProhibitsIndexing = x.IsXRobotsTagProhibitsIndexing,
                    IsMetaTagProhibitsIndexing = x.IsMetaTagProhibitsIndexing,
                    Path = x.UrlNormalized.Contains('?')
                        ? $"/{string.Join("/", x.UrlNormalized.Split('?', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0].Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}"
                        : $"/{string.Join("/", x.UrlNormalized.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}",
                    Query = x.UrlNormalized.Contains('?')
                        ? $"?{x.UrlNormalized.Split('?', StringSplitOptions.TrimEntries)[1]}"
                        : null,
                    Url = x.UrlNormalized.Contains('?')
                        ? AddSlashToEndAddress &&
                          !Path.HasExtension($"/{string.Join("/", x.UrlNormalized.Split('?', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0].Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}") &&
                          $"/{string.Join("/", x.UrlNormalized.Split('?', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0].Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}" != "/"
                        ? $"/{string.Join("/", x.UrlNormalized.Split('?', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0].Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}/?{x.UrlNormalized.Split('?', StringSplitOptions.TrimEntries)[1]}"
                        : $"/{string.Join("/", x.UrlNormalized.Split('?', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0].Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}?{x.UrlNormalized.Split('?', StringSplitOptions.TrimEntries)[1]}"
                        : AddSlashToEndAddress &&
                          !Path.HasExtension($"/{string.Join("/", x.UrlNormalized.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}") &&
                          $"/{string.Join("/", x.UrlNormalized.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}" != "/"
                            ? $"/{string.Join("/", x.UrlNormalized.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}/"
                            : $"/{string.Join("/", x.UrlNormalized.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))}",
                    PathSegmentsHashCode = x.UrlNormalized.Contains('?')
                        ? new List<int> { 17 }.Concat(x.UrlNormalized.Split('?', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)[0].Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(hashTool.GetHashCode)).ToArray()
                        : new List<int> { 17 }.Concat(x.UrlNormalized.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(hashTool.GetHashCode)).ToArray()
                })
                .OrderBy(x => x.Path)
                .ToArray() ?? [];

            // Caches the segment array a page searched from together with the page it was attached
            // to. Later siblings reuse the match instead of scanning all pages again. Because
            // pages are sorted by Path, each Children list ends up in path order.
            var pairs = new List<GeneratorSiteMapSegmentsParentPairModel>();
            foreach (var page in pages)
            {
                // A page without a query looks for its parent under its path minus the last
                // segment. A page with a query looks under its own full path, so "/a?x=1" hangs
                // under "/a"; a page with a query is never a parent.
                var pathSegments = page.Query == null ? page.PathSegmentsHashCode[..^1] : page.PathSegmentsHashCode;
                var findPair = pairs.FirstOrDefault(x => x.Segments.ArrayEqual(pathSegments));
                // On a cache hit, Level is the length of the parent's array. For example, parent
                // "/blog" with [17, hash("blog")] gives its children Level 2.
                if (findPair != null)
                {
                    findPair.Parent.Children.Add(page);
                    page.Level = findPair.Parent.PathSegmentsHashCode.Length;
                }
                else
                {
                    // The pair keeps the starting segments even when the parent is found further
                    // up. Example: with no "/blog" page, "/blog/post" walks up to "/" ([17]) and
                    // caches [17, hash("blog")] pointing at the root, so "/blog/other" hits the
                    // cache.
                    var pair = new GeneratorSiteMapSegmentsParentPairModel { Segments = pathSegments };
                    while (pathSegments.Length != 0)
                    {
                        var find = false;
                        foreach (var candidate in pages)
                        {
                            // Only pages without a query can be parents. A page either searches
                            // with an array shorter than its own or has a query itself, so it
                            // never matches itself.
                            if (candidate.Query != null || !candidate.PathSegmentsHashCode.ArrayEqual(pathSegments)) continue;
                            candidate.Children ??= [];
                            candidate.Children.Add(page);
                            pair.Parent = candidate;
                            pairs.Add(pair);
                            find = true;
                            break;
                        }

                        if (find) break;
                        pathSegments = pathSegments[..^1];
                    }

                    // Level is the length of the ancestor's array, which is 1 for children of "/".
                    // When no ancestor exists the loop empties the array, so Level is 0, as it is
                    // for "/" itself, and no pair is cached.
                    page.Level = pathSegments.Length;
                }

                if (DecreaseDirectoryPriority)
                {
                    // Each level lowers the priority by 0.1, floored at 0 and rounded to one
                    // decimal. StartPriority 0.8 gives 0.6 at Level 2 and 0 at Level 9.
                    var priority = StartPriority - 0.1 * page.Level;
                    page.Priority = Math.Round(priority > 0 ? priority : 0, 1);
                }
                else
                    page.Priority = StartPriority;
            }

            // Pages is published only after the tree and priorities are complete. ExecuteFilter
            // starts its own task, so IsLoad can turn false before that filter pass finishes.
            Pages = pages;
            ExecuteFilter();
            IsLoad = false;
        });
    }

    #endregion

    #region Properties

    public bool IsLoad
    {
        get => _isLoad;
        set
        {
            _isLoad = value;
            OnPropertyChanged(nameof(IsLoad));
        }
    }

    /// <summary>
    /// Путь к папке для сохранения карты сайта
    /// </summary>
    public string FolderPath
    {
        get => _settingService.Settings.SiteMap.FolderPath;
        set
        {
            _settingService.Settings.SiteMap.FolderPath = value;
            OnPropertyChanged(nameof(FolderPath));
            // The save is waited on synchronously, so the setter returns only after settings are
            // persisted. The other option setters follow the same pattern.
            _settingService.Save().Wait();
        }
    }

    /// <summary>
    /// Максимальное колличество ссылок в карте сайта
    /// </summary>
    public int MaxCountUrlInFile
    {
        // SaveCommand uses this as the split threshold; a page count equal to it still fits in one
        // file.
        get => _settingService.Settings.SiteMap.MaxCountUrlInFile;
        set
        {
            _settingService.Settings.SiteMap.MaxCountUrlInFile = value;
            OnPropertyChanged(nameof(MaxCountUrlInFile));
            _settingService.Save().Wait();
        }
    }

    /// <summary>
    /// Prohibit the indexing of files that contain the robots meta tag
    /// </summary>
    public bool IsMetaTagProhibitsIndexing
    {
        get => _settingService.Settings.SiteMap.IsMetaTagProhibitsIndexing;
        set
        {
            _settingService.Settings.SiteMap.IsMetaTagProhibitsIndexing = value;
            _settingService.Save().Wait();
            // Refilters so that IsExcluded and CountPages follow the new option.
            ExecuteFilter();
        }
    }

    /// <summary>
    /// Prohibit the indexing of files that contain the X-Robots-Tag in the response header
    /// </summary>
    public bool IsXRobotsTagProhibitsIndexing
    {
        get => _settingService.Settings.SiteMap.IsXRobotsTagProhibitsIndexing;
        set
        {
            _settingService.Settings.SiteMap.IsXRobotsTagProhibitsIndexing = value;
            _settingService.Save().Wait();
            ExecuteFilter();
        }
    }

    /// <summary>
    /// Уровень приоритетности страниц
    /// </summary>
    public double StartPriority
    {
        get => _settingService.Settings.SiteMap.StartPriority;
        set
        {
            _settingService.Settings.SiteMap.StartPriority = value;
            // Priorities are recomputed in the background from each page's stored Level; the tree
            // is not rebuilt.
            ResetPriority();
            _settingService.Save().Wait();
        }
    }

    public CheckBoxModel[]? RobotsUserAgents
    {
        // The getter returns the array stored in settings. OnOffRobotsUserAgentCommand writes this
        // same array back and saves it.
        get => _settingService.Settings.SiteMap.RobotsUserAgents;
        set
        {
            _settingService.Settings.SiteMap.RobotsUserAgents = value;
            _settingService.Save().Wait();
            ExecuteFilter();
        }
    }

    /// <summary>
    /// When on, a page is excluded if any checked user agent is among the agents whose robots rules
    /// forbid that page.
    /// </summary>
    public bool IsRobotsNoIndex
    {
        get => _settingService.Settings.SiteMap.IsRobotsNoIndex;
        set
        {
            _settingService.Settings.SiteMap.IsRobotsNoIndex = value;
            OnPropertyChanged(nameof(IsRobotsNoIndex));
            _settingService.Save().Wait();
            ExecuteFilter();
        }
    }

    public bool DecreaseDirectoryPriority
    {
        get => _settingService.Settings.SiteMap.DecreaseDirectoryPriority;
        set
        {
            _settingService.Settings.SiteMap.DecreaseDirectoryPriority = value;
            // Switching the option recomputes every page's priority from its Level, using the same
            // formula as Load.
            ResetPriority();
            _settingService.Save().Wait();
        }
    }

    public bool AddSlashToEndAddress
    {
        get => _settingService.Settings.SiteMap.AddSlashToEndAddress;
        set
        {
            _settingService.Settings.SiteMap.AddSlashToEndAddress = value;
            _settingService.Save().Wait();
            // Url depends on this option, so RebuildUrl recomputes it from Path and Query.
            RebuildUrl();
        }
    }

    /// <summary>
    /// Declared async void so the setter can start it without awaiting; any exception, including
    /// one from the background loop, is swallowed below. With the slash on, "/blog" becomes
    /// "/blog/", "/blog?x=1" becomes "/blog/?x=1", "/file.pdf" is unchanged and "/" keeps its
    /// current Url. With the slash off, Url is Path plus Query.
    /// </summary>
    private async void RebuildUrl()
    {
        try
        {
            await Task.Run(() =>
            {
                if (AddSlashToEndAddress)
                {
                    foreach (var page in Pages)
                    {
                        if (page.Path == "/") continue;
                        if (page.Query != null)
                            page.Url = Path.HasExtension(page.Path) ? page.Path + page.Query : page.Path + "/" + page.Query;
                        else
                            page.Url = Path.HasExtension(page.Path) ? page.Path : page.Path + "/";
                    }
                }
                else
                {
                    foreach (var page in Pages)
                    {
                        if (page.Query != null)
                            page.Url = page.Path + page.Query;
                        else
                            page.Url = page.Path;
                    }
                }
            });
            // Exclude templates match the Url, so the filter runs again on the new values.
            ExecuteFilter();
            // The Url values shown in the list have changed, so the bindings reread VirtualPages.
            OnPropertyChanged(nameof(VirtualPages));
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Applies the same formula as Load to each page's stored Level. It runs on its own task and
    /// returns at once.
    /// </summary>
    private void ResetPriority()
    {
        Task.Run(() =>
        {
            foreach (var page in Pages)
            {
                if (DecreaseDirectoryPriority)
                {
                    var priority = StartPriority - 0.1 * page.Level;
                    page.Priority = Math.Round(priority > 0 ? priority : 0, 1);
                }
                else
                    page.Priority = StartPriority;
            }
        });
    }

    /// <summary>
    /// Number of pages the last ExecuteFilter pass left unexcluded; that pass raises the change
    /// notification manually.
    /// </summary>
    public int CountPages { get; set; }

    /// <summary>
    /// Rows the tree view shows: a new array of the pages whose IsVisible is set, rebuilt on every
    /// read. Excluded pages stay in it and are marked by IsExcluded.
    /// </summary>
    public GeneratorSiteMapItemModel[] VirtualPages => Pages.Where(x => x.IsVisible).ToArray();

    #endregion

    #region Methods

    private void ExecuteFilter()
    {
        Task.Run(() =>
        {
            // Only enabled templates count. Matching is a case-sensitive substring test on Url, so
            // template "/tag/" excludes both "/tag/news/" and "/blog/tag/x".
            var excludes = Excludes.Where(x => x.IsEnable).Select(s => s.Template).ToArray();
            // userAgents is null when there is no agent list, which turns the robots rule off even
            // when IsRobotsNoIndex is set.
            var userAgents = RobotsUserAgents?.Where(x => x.IsChecked).Select(x => x.Content.ToString() ?? string.Empty).ToImmutableHashSet();
            // The pass counts into a local and sets CountPages once, so overlapping passes do not
            // add into one shared counter.
            var countPages = 0;
            foreach (var page in Pages)
            {
                // A single matching rule excludes the page; the checks run in this order and stop
                // at the first hit.
                if ((IsMetaTagProhibitsIndexing && page.IsMetaTagProhibitsIndexing) ||
                    (IsXRobotsTagProhibitsIndexing && page.IsXRobotsTagProhibitsIndexing) ||
                    (IsRobotsNoIndex && userAgents != null && page.RobotsRulesProhibitsIndexing?.Any(userAgents.Contains) == true) ||
                    (excludes.Length > 0 && excludes.Any(a => page.Url.Contains(a))))
                {
                    page.IsExcluded = true;
                    continue;
                }

                page.IsExcluded = false;
                countPages++;
            }

            CountPages = countPages;

            OnPropertyChanged(nameof(CountPages));
            OnPropertyChanged(nameof(VirtualPages));
        });
    }

    /// <summary>
    /// Each read of the property creates a new command. The flip and the tree walk run on a
    /// background task, and then VirtualPages is announced so the list shrinks or grows.
    /// </summary>
    public ICommand ToggleChildrenVisible => new DelegateCommand(obj =>
    {
        if (obj is GeneratorSiteMapItemModel item)
            Task.Run(() =>
            {
                item.IsChildrenVisible = !item.IsChildrenVisible;
                TogglerCollapsePages(item, item.IsChildrenVisible);
                OnPropertyChanged(nameof(VirtualPages));
            });
    });

    /// <summary>
    /// Collapsing hides every descendant. Expanding shows the direct children, but a grandchild
    /// only if its parent is visible and was itself left expanded. For example, expanding A shows
    /// its child B but not B's children if B was collapsed before.
    /// </summary>
    private void TogglerCollapsePages(GeneratorSiteMapItemModel parent, bool isVisible)
    {
        if (parent.Children == null)
            return;

        foreach (var page in parent.Children)
        {
            page.IsVisible = isVisible;
            TogglerCollapsePages(page, page is { IsChildrenVisible: true, IsVisible: true });
        }
    }

    /// <summary>
    /// Applies action to item first and then to each descendant, depth-first through Children.
    /// </summary>
    public void PageChildrenRecursiveAction(GeneratorSiteMapItemModel item, Action<GeneratorSiteMapItemModel> action)
    {
        action.Invoke(item);
        if (item.Children == null)
            return;

        foreach (var page in item.Children)
            PageChildrenRecursiveAction(page, action);
    }

    public string? Template { get; set; }

    /// <summary>
    /// Priority choices from 0 to 1 in steps of 0.1, matching the one-decimal rounding used for
    /// computed priorities.
    /// </summary>
    public double[] PrioritySource => [0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1];

    /// <summary>
    /// The changefreq values defined by the sitemap protocol.
    /// </summary>
    public string[] ChangeFreqSource =>
    [
        "always", "hourly", "daily", "weekly", "monthly", "yearly", "never"
    ];

    public ICommand OnOffRobotsUserAgentCommand => new DelegateCommandAsync(async _ =>
    {
        try
        {
            // Writes the current array back into settings and awaits the save before refiltering;
            // any failure is shown in a message box.
            _settingService.Settings.SiteMap.RobotsUserAgents = RobotsUserAgents;
            await _settingService.Save();
            ExecuteFilter();
        }
        catch (Exception e)
        {
            CustomMessageBox.Show(e.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    });

    public ICommand AddExcludeCommand => new DelegateCommandAsync(async _ =>
    {
        try
        {
            // Rejects blank input and, after trimming, an exact duplicate template. Each failure
            // is thrown and caught below so its message reaches the user.
            if (string.IsNullOrWhiteSpace(Template))
                throw new Exception("Добавляемый шаблон не должен быть пустым");
            Template = Template.Trim();
            if (Excludes.Any(x => x.Template == Template))
                throw new Exception($"Такой \"{Template}\" шаблон уже есть");
            Excludes.Add(new SettingSiteMapExcludeModel { Template = Template });
            // Settings receive a new list, so later changes to the collection reach settings only
            // when it is copied again.
            _settingService.Settings.SiteMap.Excludes = Excludes.ToList();
            await _settingService.Save();
            // Template is cleared only after a successful save, so the typed text remains if
            // saving throws.
            Template = string.Empty;
            OnPropertyChanged(nameof(Template));
            ExecuteFilter();
        }
        catch (Exception e)
        {
            CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    });

    public ICommand OnOffExcludeCommand => new DelegateCommand(obj =>
    {
        try
        {
            if (obj is SettingSiteMapExcludeModel item)
            {
                // The lookup is by template text. Templates added through AddExcludeCommand are
                // unique, so it finds a single entry for them.
                var exclude = Excludes.FirstOrDefault(x => x.Template == item.Template);
                if (exclude == null) throw new Exception("Что-то пошло не так...");
                exclude.IsEnable = !exclude.IsEnable;

                _settingService.Settings.SiteMap.Excludes = Excludes.ToList();
                _settingService.Save().Wait();
            }

            // The filter runs even when obj is not an exclude model.
            ExecuteFilter();
        }
        catch (Exception e)
        {
            CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    });

    public ICommand DeleteExcludeCommand => new DelegateCommand(obj =>
    {
        try
        {
            if (obj is SettingSiteMapExcludeModel item)
            {
                Excludes.Remove(item);
                // Removing an exclude replaces the settings list and saves it before the pages are
                // refiltered.
                _settingService.Settings.SiteMap.Excludes = Excludes.ToList();
                _settingService.Save().Wait();
            }

            ExecuteFilter();
        }
        catch (Exception e)
        {
            CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    });

    public ICommand FolderBrowserDialogCommand => new DelegateCommand(_ => { FolderBrowser(); });

    /// <summary>
    /// Returns true only when the user picks a folder, and assigning FolderPath saves that choice
    /// to settings. Cancel or an error returns false, which makes SaveCommand stop.
    /// </summary>
    private bool FolderBrowser()
    {
        try
        {
            using var dlg = new FolderBrowserDialog();
            if (dlg.ShowDialog() != DialogResult.OK) return false;
            FolderPath = dlg.SelectedPath;
            return true;
        }
        catch (Exception e)
        {
            CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    private void OpenExportFolder()
    {
        try
        {
            if (!Directory.Exists(_settingService.Settings.SiteMap.FolderPath))
                throw new Exception("Не верный путь к каталогу");

            // Opens the export folder in Explorer, passing the path as a single argument.
            Process.Start("explorer.exe", new[] { _settingService.Settings.SiteMap.FolderPath });
        }
        catch (Exception e)
        {
            CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    public ICommand SaveCommand => new DelegateCommandAsync(async _ =>
    {
        // A missing folder is asked for first, before the background task starts; if the user
        // cancels, nothing is generated.
        if (string.IsNullOrWhiteSpace(FolderPath) && !FolderBrowser())
            return;
        // The checks, file writing and message boxes all run inside the background task, and any
        // error ends up in one message box.
        await Task.Run(() =>
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FolderPath))
                    throw new Exception("Укажите каталог для соранения карты сайта");

                if (!Directory.Exists(FolderPath))
                    throw new Exception("Этого каталога не существует");

                // Matches any .xml file with "sitemap" in its name, which covers sitemap.xml and
                // the numbered sitemap-N.xml files. They are deleted before writing because
                // SaveSiteMap opens files with OpenOrCreate, which does not truncate. Declining
                // the prompt cancels the export.
                var files = Directory.GetFiles(FolderPath, "*sitemap*.xml");
                if (files.Length > 0)
                {
                    if (CustomMessageBox.Show($"В выбранной директории есть какие то файлы карты сайта\n\n{string.Join("\n", files)}\n\nМожно удалять?",
                            "Опаньки...", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return;

                    try
                    {
                        foreach (var file in files)
                            File.Delete(file);
                    }
                    catch (Exception)
                    {
                        // If any delete fails, nothing is written, and files removed before the
                        // failure stay deleted.
                        CustomMessageBox.Show("Некоторые файлы не удалось удалить, возможно они заняты другим процессом...\n\nЗакройте приложения которые их используют и повторите операцию.",
                            "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                // Only pages that are IsActive and not excluded are written; collapsed, hidden
                // rows are still included.
                var pages = Pages.Where(x => x is { IsActive: true, IsExcluded: false }).ToArray();
                // More pages than MaxCountUrlInFile are split into evenly sized files plus an
                // index. For 120 pages and a limit of 50, countFiles is 3 and pagesOfFile is 40,
                // giving sitemap-0, sitemap-1 and sitemap-2 with 40 pages each. The split expects
                // MaxCountUrlInFile to be positive.
                if (pages.Length > MaxCountUrlInFile)
                {
                    var countFiles = (int)Math.Ceiling(pages.Length / (double)MaxCountUrlInFile);
                    var fileNames = new string[countFiles];
                    var pagesOfFile = (int)Math.Ceiling(pages.Length / (double)countFiles);
                    for (var i = 0; i < countFiles; i++)
                    {
                        var fileName = $"sitemap-{i}";
                        // Every file but the last takes pagesOfFile pages; the last takes what
                        // remains, which never exceeds MaxCountUrlInFile.
                        var pagesArray = pages.Skip(i * pagesOfFile).Take(i < countFiles - 1 ? pagesOfFile : MaxCountUrlInFile).ToArray();
                        CreateSiteMap(pagesArray, fileName);
                        fileNames[i] = fileName;
                    }

                    // The index gets the plain name sitemap.xml and lists the numbered files.
                    CreateSiteMapIndex(fileNames);
                }
                else
                    CreateSiteMap(pages, "sitemap");

                if (CustomMessageBox.Show("Карта сайта успешно сгенерирована.\n\nОткрыть папку с файлами?", "Ура!", MessageBoxButton.YesNo, MessageBoxImage.Information) ==
                    MessageBoxResult.Yes)
                    OpenExportFolder();
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });
    });

    /// <summary>
    /// Writes one url entry per page. Location joins Website.Url directly with the page Url, which
    /// begins with "/". LastModified is the generation date. Priority is formatted with "F1" in
    /// en-CA so the decimal separator is a point, e.g. 0.5 becomes "0.5" under any user culture.
    /// </summary>
    private void CreateSiteMap(GeneratorSiteMapItemModel[] pages, string fileName)
    {
        var sitemapModel = new SiteMapModel
        {
            Url = pages.Select(x => new SiteMapUrlModel
            {
                Location = _settingService.Settings.Website.Url + x.Url,
                LastModified = DateTime.Now.ToString("yyyy-MM-dd"),
                ChangeFreq = x.ChangeFreq,
                Priority = x.Priority.ToString("F1", System.Globalization.CultureInfo.CreateSpecificCulture("en-CA"))
            }).ToArray()
        };
        SaveSiteMap(sitemapModel, fileName);
    }

    /// <summary>
    /// Each index entry points at Website.Url + "/" + name + ".xml", so "sitemap-0" becomes
    /// ".../sitemap-0.xml", matching the file SaveSiteMap writes under that name.
    /// </summary>
    private void CreateSiteMapIndex(string[] fileNames)
    {
        var siteMapIndexModel = new SiteMapIndexModel
        {
            SiteMap = fileNames.Select(x => new SiteMapIndexUrlModel
            {
                Location = _settingService.Settings.Website.Url + "/" + x + ".xml",
                LastModified = DateTime.Now.ToString("yyyy-MM-dd")
            }).ToArray()
        };
        SaveSiteMap(siteMapIndexModel, "sitemap");
    }

    /// <summary>
    /// Serializes model with XmlSerializer to FolderPath/fileName.xml. The stream is closed on both
    /// the success and failure paths, and a failure is rethrown to the caller, which in SaveCommand
    /// shows it in a message box.
    /// </summary>
    private void SaveSiteMap<T>(T model, string fileName)
    {
        var file = new FileStream(Path.Combine(FolderPath, fileName + ".xml"), FileMode.OpenOrCreate, FileAccess.ReadWrite);
        try
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(file, model);
        }
        catch (Exception)
        {
            file.Close();
            file.Dispose();
            throw;
        }
        finally
        {
            file.Close();
            file.Dispose();
        }
    }

    #endregion
}
