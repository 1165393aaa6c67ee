/*
 * Builds the page list for an llms.txt file from the crawled project pages, lets the user pick
 * which pages go in, and writes the file and the selection. The constructor copies saved exclude
 * templates and robots user-agent choices from settings and starts Load. Load runs on a background
 * task: it normalizes URLs, restores titles, descriptions and selection from the project database,
 * links each page to its nearest ancestor page to form a tree, and then runs ExecuteFilter.
 * ExecuteFilter, RebuildUrl and the tree toggles change the shared Pages array and CountPages,
 * then raise VirtualPages so the view reads the visible rows again. SaveCommand writes llms.txt
 * and, at the same time, replaces the stored selection in the database.
 */
using Microsoft.EntityFrameworkCore;
using System.Buffers;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WC.Data;
using WebCrawler.Tools;
using WebCrawler.Extensions;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Models.Project;
using WebCrawler.Services;
using System.Collections.Immutable;

namespace WebCrawler.ViewModels
{
    /// <summary>
    /// Window state for choosing pages; most settings-backed properties save through SettingService
    /// at once and then refilter or rebuild URLs.
    /// </summary>
    public class GeneratorLLMSWindowViewModel : ObservableObject
    {
        /// <summary>
        /// All options live in the LLMS section of this service's Settings and are saved after each
        /// change.
        /// </summary>
        private readonly SettingService _settingService;
        private readonly ProjectService _projectService;
        /// <summary>
        /// Opens the project database keyed by Settings.Id, in Load to read the stored selection
        /// and in Save to replace it.
        /// </summary>
        private readonly DataService _dataService;
        /// <summary>
        /// Starts true so the view shows loading until the background Load sets IsLoad to false.
        /// </summary>
        private bool _isLoad = true;

        /// <summary>
        /// Templates bound to the view; ExecuteFilter excludes a page when its Url contains an
        /// enabled template as a plain substring.
        /// </summary>
        public ObservableCollection<SettingSiteMapExcludeModel> Excludes { get; set; } = new();

        /// <summary>
        /// Every eligible page in path order, set once by Load; VirtualPages filters it by
        /// IsVisible, and SaveCommand and Save filter it by IsActive.
        /// </summary>
        private GeneratorLLMSItemModel[] Pages { get; set; } = Array.Empty<GeneratorLLMSItemModel>();

        public GeneratorLLMSWindowViewModel(SettingService settingService,
            ProjectService projectService,
            RobotsService robotsService,
            DataService dataService)
        {
            _settingService = settingService;
            _projectService = projectService;
            _dataService = dataService;

            // Without a project page list nothing is loaded and the user-agent list is not
            // rebuilt, so Pages stays empty.
            if (_projectService.Project.Pages != null)
            {
                // Only a non-empty saved list replaces the empty default collection; later edits
                // are written back by assigning a new array to Settings.LLMS.Excludes.
                if (_settingService.Settings.LLMS.Excludes != null && _settingService.Settings.LLMS.Excludes.Count > 0)
                {
                    Excludes = new ObservableCollection<SettingSiteMapExcludeModel>(_settingService.Settings.LLMS.Excludes);
                }

                // Load returns at once and does its work on a pool thread.
                Load();

                // Names of the agents checked last time, read from saved settings before the
                // assignment below replaces them.
                var selectedUserAgents = _settingService.Settings.LLMS.RobotsUserAgents?.Where(x => x.IsChecked).Select(x => x.Content.ToString() ?? string.Empty)
                    .ToHashSet();

                if (selectedUserAgents != null && selectedUserAgents.Count > 0)
                {
                    // The list is rebuilt from robotsService's current agents, so a saved agent no
                    // longer there is dropped and a new one starts unchecked; the RobotsUserAgents
                    // setter also saves settings and runs ExecuteFilter.
                    RobotsUserAgents = robotsService.Robots.UserAgents.Select(x => new CheckBoxModel
                    {
                        Content = x.Name,
                        IsChecked = selectedUserAgents.Contains(x.Name)
                    }).ToArray();
                }
                else
                {
                    // With nothing saved as checked, every agent starts unchecked.
                    RobotsUserAgents = robotsService.Robots.UserAgents.Select(x => new CheckBoxModel
                    {
                        Content = x.Name,
                        IsChecked = false
                    }).ToArray();
                }
            }
        }

        private void Load()
        {
            Task.Run(() =>
            {
                HashTool hashTool = new();

                // Keeps only internal HTML pages with a 2xx status or 403; the title falls back
                // from ContentTitle to ContentTagH1 to empty, and only the user-agent keys of the
                // robots rules are kept.
                GeneratorLLMSItemModel[] pages = _projectService.Project.Pages?
                    .Where(x =>
                        x.IsInternal
                        && x is { ContentType: "text/html", StatusCode: >= 200 and (< 300 or 403) })
                .Select(x => new GeneratorLLMSItemModel()
                {
                    Id = x.Id,
                    Url = x.UrlNormalized,
                    Title = x.ContentTitle ?? x.ContentTagH1 ?? "",
                    Description = x.ContentMetaDescription ?? "",
                    RobotsRulesProhibitsIndexing = x.RobotsRulesProhibitsIndexing?.Keys.ToArray(),
                    IsXRobotsTagProhibitsIndexing = x.IsXRobotsTagProhibitsIndexing,
                    IsMetaTagProhibitsIndexing = x.IsMetaTagProhibitsIndexing,
                }).Select(x =>
                {
                    // Path and query are stored apart so RebuildUrl can add or drop the slash
                    // between them; '/a//b/?x=1' gives Path '/a/b', Query '?x=1', and Url
                    // '/a/b/?x=1' when AddSlashToEndAddress is on.
                    if (x.Url.Contains('?'))
                    {
                        var urlSplit = x.Url.Split('?', StringSplitOptions.TrimEntries);
                        var urlSegments = urlSplit[0].Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        x.Path = "/" + string.Join("/", urlSegments);
                        x.Query = "?" + urlSplit[1];
                        // The root and paths with a file extension never get a trailing slash, so
                        // '/doc.pdf' stays as it is.
                        x.Url = AddSlashToEndAddress && !Path.HasExtension(x.Path) && x.Path != "/" ? x.Path + "/" + x.Query : x.Path + x.Query;

                        // The array length is the segment count plus one: '/a/b' becomes [17,
                        // h(a), h(b)].
                        x.PathSegmentsHashCode = [17, .. urlSegments.Select(hashTool.GetHashCode)];
                    }
                    else
                    {
                        var urlSegments = x.Url.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                        x.Path = "/" + string.Join("/", urlSegments);
                        x.Url = AddSlashToEndAddress && !Path.HasExtension(x.Path) && x.Path != "/" ? x.Path + "/" : x.Path;

                        x.PathSegmentsHashCode = [17, .. urlSegments.Select(hashTool.GetHashCode)];
                    }
                    return x;
                })
                .OrderBy(x => x.Path)
                .ToArray() ?? [];

                // Stays null when the table is empty or the read fails, and that decides below
                // whether the default selection is applied.
                FrozenDictionary<int, WC.Data.Entities.GeneratorLLMS>? frozenDictionaryPageFromDataBase = null;

                // Wait() blocks this background thread on the task the factory returns, before any
                // page is matched against stored rows.
                _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async db =>
                {
                    try
                    {
                        // Keyed by page Id; a read error is swallowed below and leaves the
                        // dictionary null.
                        var dictionaryPageFromDataBase = await db.GeneratorLLMS.ToDictionaryAsync(x => x.Id);

                        if (!dictionaryPageFromDataBase.IsNullOrEmpty())
                        {
                            frozenDictionaryPageFromDataBase = dictionaryPageFromDataBase.ToFrozenDictionary();
                        }
                    }
                    catch
                    {
                    }
                }).Wait();

                List<GeneratorLLMSSegmentsParentPairModel> parentPairs = [];

                foreach (var page in pages)
                {
                    // A stored row restores the edited title and description and marks the page
                    // selected, counting it.
                    if (frozenDictionaryPageFromDataBase != null && frozenDictionaryPageFromDataBase.TryGetValue(page.Id, out var storedPage))
                    {
                        page.Title = storedPage.Title;
                        page.Description = storedPage.Description;
                        page.IsActive = true;
                        CountPages++;
                    }

                    // A page without a query is matched against its own segments minus the last
                    // one, i.e. its parent directory; a page with a query keeps all segments, so
                    // "/a/b?x=1" looks for "/a/b" as parent and is never a parent itself. The
                    // leading 17 in every hash array means even "/" yields a one-element array, so
                    // "/" itself gets an empty lookup key and no parent.
                    var pathSegments = page.Query == null ? page.PathSegmentsHashCode[..^1] : page.PathSegmentsHashCode;

                    // Siblings share a lookup key, so after the first of them finds its parent,
                    // the others reuse the cached pair instead of scanning all pages again.
                    var cachedPair = parentPairs.FirstOrDefault(x => x.Segments.ArrayEqual(pathSegments));

                    if (cachedPair != null)
                    {
                        cachedPair.Parent.Children.Add(page);
                        // Level equals the parent's hash length: a child of '/a' ([17, h(a)]) gets
                        // 2, the same value the search below would leave in pathSegments.
                        page.Level = cachedPair.Parent.PathSegmentsHashCode.Length;
                        continue;
                    }

                    var parentPair = new GeneratorLLMSSegmentsParentPairModel()
                    {
                        Segments = pathSegments
                    };

                    // Walks up one segment at a time until a query-less page has exactly these
                    // segments; '/a/b/c' with no '/a/b' page tries [17,a,b], then [17,a], and
                    // attaches to '/a'.
                    while (pathSegments.Length != 0)
                    {
                        bool isBreak = false;

                        foreach (var item in pages)
                        {
                            // Only query-less pages can be parents, and the first match in path
                            // order wins if two pages share a path.
                            if (item.Query == null && item.PathSegmentsHashCode.ArrayEqual(pathSegments))
                            {
                                if (item.Children == null)
                                {
                                    item.Children = [];
                                }

                                // The parent gets a Children list on first use, and the key is
                                // cached only when a parent is found.
                                item.Children.Add(page);
                                parentPair.Parent = item;
                                parentPairs.Add(parentPair);
                                isBreak = true;
                                break;
                            }
                        }

                        if (isBreak)
                        {
                            break;
                        }
                        else
                        {
                            // Drops the last element; if even [17] has no match because there is
                            // no root page, the loop ends with an empty array.
                            pathSegments = pathSegments[..^1];
                        }
                    }

                    // Level is the length of the matched key: a page directly under '/' gets 1,
                    // and a page with no ancestor page gets 0.
                    page.Level = pathSegments.Length;
                }

                // With no stored selection (first run, empty table or failed read), the first 1000
                // pages by level and then path are preselected.
                if (frozenDictionaryPageFromDataBase == null)
                {
                    // 1000 is the same cap that SwitchActiveCommand, RecursiveSwitchActive and
                    // SaveCommand apply.
                    foreach (var page in pages.OrderBy(x => x.Level).ThenBy(x => x.Path).Take(1000))
                    {
                        page.IsActive = true;
                        CountPages++;
                    }
                }

                // Pages is set only after the tree and the selection are complete; ExecuteFilter
                // then deselects excluded pages and lowers CountPages.
                Pages = pages;

                ExecuteFilter();

                // ExecuteFilter has only been started at this point, so it may still be running
                // when the loading state clears.
                IsLoad = false;
            });
        }

        public bool IsLoad
        {
            get { return _isLoad; }
            set
            {
                _isLoad = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Writes straight into settings and blocks until they are saved; FolderBrowser sets it and
        /// SaveCommand reads it back.
        /// </summary>
        public string? FolderPath
        {
            get { return _settingService.Settings.LLMS.FolderPath; }
            set
            {
                _settingService.Settings.LLMS.FolderPath = value;
                OnPropertyChanged();
                _settingService.Save().Wait();
            }
        }

        /// <summary>
        /// Toggling a filter option saves it and runs ExecuteFilter again; pages it now excludes
        /// are deselected, but pages it stops excluding are not selected again.
        /// </summary>
        public bool IsMetaTagProhibitsIndexing
        {
            get { return _settingService.Settings.LLMS.IsMetaTagProhibitsIndexing; }
            set
            {
                _settingService.Settings.LLMS.IsMetaTagProhibitsIndexing = value;
                _settingService.Save().Wait();
                ExecuteFilter();
            }
        }

        public bool IsXRobotsTagProhibitsIndexing
        {
            get { return _settingService.Settings.LLMS.IsXRobotsTagProhibitsIndexing; }
            set
            {
                _settingService.Settings.LLMS.IsXRobotsTagProhibitsIndexing = value;
                _settingService.Save().Wait();
                ExecuteFilter();
            }
        }

        /// <summary>
        /// Changing IsChecked on an element does not go through this setter;
        /// OnOffRobotsUserAgentCommand handles that by saving the same array and refiltering.
        /// </summary>
        public CheckBoxModel[]? RobotsUserAgents
        {
            get { return _settingService.Settings.LLMS.RobotsUserAgents; }
            set
            {
                _settingService.Settings.LLMS.RobotsUserAgents = value;
                _settingService.Save().Wait();
                ExecuteFilter();
            }
        }

        /// <summary>
        /// Turns on the robots-rules check, which looks only at the agents checked in
        /// RobotsUserAgents.
        /// </summary>
        public bool IsRobotsNoIndex
        {
            get { return _settingService.Settings.LLMS.IsRobotsNoIndex; }
            set
            {
                _settingService.Settings.LLMS.IsRobotsNoIndex = value;
                OnPropertyChanged();
                _settingService.Save().Wait();
                ExecuteFilter();
            }
        }

        /// <summary>
        /// Only URLs change here, through RebuildUrl; filtering is not run again.
        /// </summary>
        public bool AddSlashToEndAddress
        {
            get { return _settingService.Settings.LLMS.AddSlashToEndAddress; }
            set
            {
                _settingService.Settings.LLMS.AddSlashToEndAddress = value;
                _settingService.Save().Wait();
                RebuildUrl();
            }
        }

        /// <summary>
        /// Runs in the background and swallows errors; with the option on, '/a' becomes '/a/' and
        /// '/a?x=1' becomes '/a/?x=1', while '/' and paths with an extension keep no slash, the
        /// same rules Load uses.
        /// </summary>
        private async void RebuildUrl()
        {
            try
            {
                await Task.Run(() =>
                {
                    if (AddSlashToEndAddress)
                    {
                        foreach (var item in Pages)
                        {
                            if (item.Path == "/")
                                continue;

                            if (item.Query != null)
                            {
                                item.Url = Path.HasExtension(item.Path) ? item.Path + item.Query : item.Path + "/" + item.Query;
                            }
                            else
                            {
                                item.Url = Path.HasExtension(item.Path) ? item.Path : item.Path + "/";
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in Pages)
                        {
                            if (item.Query != null)
                            {
                                item.Url = item.Path + item.Query;
                            }
                            else
                            {
                                item.Url = item.Path;
                            }
                        }
                    }
                });

                // Raised after the pass so the view rebuilds its rows with the new URLs.
                OnPropertyChanged(nameof(VirtualPages));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Number of selected pages, kept up to date by Load, ExecuteFilter and the switch
        /// commands; its setter raises no change event, so callers raise CountPages themselves.
        /// </summary>
        public int CountPages { get; set; }

        /// <summary>
        /// Computed on every read, so raising VirtualPages makes the view fetch a fresh array of
        /// visible rows.
        /// </summary>
        public GeneratorLLMSItemModel[] VirtualPages
        {
            get { return Pages.Where(x => x.IsVisible).ToArray(); }
        }

        /// <summary>
        /// Marks a page excluded when any enabled rule matches and deselects it, lowering the
        /// count; a page that passes only has IsExcluded cleared.
        /// </summary>
        private void ExecuteFilter()
        {
            Task.Run(() =>
            {
                // Reads the enabled templates once, before the pass.
                var excludes = Excludes.Where(x => x.IsEnable).Select(s => s.Template).ToArray();

                // Null when there is no agent list, which turns off the robots check whatever
                // IsRobotsNoIndex is.
                var selectedRobotsUserAgents = RobotsUserAgents?.Where(x => x.IsChecked).Select(x => x.Content.ToString() ?? string.Empty).ToImmutableHashSet();

                // Passes run one at a time, so an overlapping pass cannot deselect and count the
                // same page twice.
                lock (Pages)
                {
                    foreach (var page in Pages)
                    {
                        // A page's robots rules list the agents that forbid indexing, and one
                        // checked agent among them is enough; a template matches as a substring of
                        // Url, so '/tag' excludes both '/tag/' and '/blog/tags/'.
                        if (IsMetaTagProhibitsIndexing && page.IsMetaTagProhibitsIndexing
                            || IsXRobotsTagProhibitsIndexing && page.IsXRobotsTagProhibitsIndexing
                            || (IsRobotsNoIndex && selectedRobotsUserAgents != null && page.RobotsRulesProhibitsIndexing?.Any(selectedRobotsUserAgents.Contains) == true)
                            || (excludes.Length > 0 && excludes.Any(a => page.Url.Contains(a))))
                        {
                            page.IsExcluded = true;
                            if (page.IsActive)
                            {
                                page.IsActive = false;
                                CountPages--;
                            }
                        }
                        else
                        {
                            page.IsExcluded = false;
                        }
                    }
                }

                // Both are raised from the pool thread once the pass is done.
                OnPropertyChanged(nameof(CountPages));
                OnPropertyChanged(nameof(VirtualPages));
            });
        }

        /// <summary>
        /// Flips whether a row's subtree is shown; each read of the property creates a new command
        /// object.
        /// </summary>
        public ICommand ToggleChildrenVisible
        {
            get
            {
                return new DelegateCommand(obj =>
                {
                    if (obj is GeneratorLLMSItemModel item)
                    {
                        Task.Run(() =>
                        {
                            item.IsChildrenVisible = !item.IsChildrenVisible;
                            // The flag is flipped first so the recursion works with the new value.
                            TogglerCollapsePages(item, item.IsChildrenVisible);
                            OnPropertyChanged(nameof(VirtualPages));
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Sets each child's IsVisible, then recurses with true only for a child that is now
        /// visible and itself expanded; collapsing hides the whole subtree, and expanding reopens
        /// only the branches that were left expanded.
        /// </summary>
        private void TogglerCollapsePages(GeneratorLLMSItemModel parent, bool isVisible)
        {
            if (parent.Children == null)
            {
                return;
            }

            foreach (var item in parent.Children)
            {
                item.IsVisible = isVisible;
                TogglerCollapsePages(item, item is { IsChildrenVisible: true, IsVisible: true });
            }
        }

        /// <summary>
        /// The handler reads item.IsActive as the state the row has already switched to: on counts
        /// +1 and off counts -1; switching a page on when 1000 are already selected turns it back
        /// off and leaves the count as it is.
        /// </summary>
        public ICommand SwitchActiveCommand
        {
            get
            {
                return new DelegateCommand(x =>
                {
                    if (x is GeneratorLLMSItemModel item)
                    {
                        if (item.IsActive && CountPages >= 1000)
                        {
                            item.IsActive = false;
                            return;
                        }

                        CountPages = item.IsActive ? CountPages + 1 : CountPages - 1;

                        // Holding Shift applies the same state to the whole subtree through
                        // RecursiveSwitchActive.
                        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                        {
                            if (item.Children != null)
                            {
                                foreach (var i in item.Children)
                                {
                                    RecursiveSwitchActive(i, item.IsActive);
                                }
                            }
                        }

                        OnPropertyChanged(nameof(CountPages));
                    }
                });
            }
        }

        /// <summary>
        /// Excluded pages keep their state, but their children are still visited; the count changes
        /// only when a page's state actually flips, and the check at entry leaves the item and its
        /// subtree unchanged once 1000 is reached.
        /// </summary>
        private void RecursiveSwitchActive(GeneratorLLMSItemModel item, bool value)
        {
            if (CountPages >= 1000)
            {
                return;
            }

            if (!item.IsExcluded)
            {
                if (item.IsActive != value)
                {
                    CountPages = value ? CountPages + 1 : CountPages - 1;
                }

                item.IsActive = value;
            }

            if (item.Children == null)
            {
                return;
            }

            foreach (var i in item.Children)
            {
                RecursiveSwitchActive(i, value);
            }
        }

        /// <summary>
        /// Text of the template being typed; AddExcludeCommand trims it, checks it and clears it.
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Assigns the same array back to settings, saves it and refilters; any error is shown in a
        /// message box.
        /// </summary>
        public ICommand OnOffRobotsUserAgentCommand
        {
            get
            {
                return new DelegateCommandAsync(async _ =>
                {
                    try
                    {
                        _settingService.Settings.LLMS.RobotsUserAgents = RobotsUserAgents;
                        await _settingService.Save();
                        ExecuteFilter();
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Rejects blank input, and rejects duplicates after trimming: ' /tag ' is stored as '/tag'
        /// and refused if '/tag' already exists.
        /// </summary>
        public ICommand AddExcludeCommand
        {
            get
            {
                return new DelegateCommandAsync(async _ =>
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(Template))
                        {
                            throw new Exception("Добавляемый шаблон не должен быть пустым");
                        }

                        Template = Template.Trim();

                        if (Excludes.Any(x => x.Template == Template))
                        {
                            throw new Exception($"Такой \"{Template}\" шаблон уже есть");
                        }

                        Excludes.Add(new SettingSiteMapExcludeModel
                        {
                            Template = Template,
                        });

                        // Settings get a fresh array copy after each change, so the saved list
                        // follows Excludes.
                        _settingService.Settings.LLMS.Excludes = [.. Excludes];
                        await _settingService.Save();

                        // The Template setter raises no change event, so the clear is announced
                        // here.
                        Template = string.Empty;
                        OnPropertyChanged(nameof(Template));

                        ExecuteFilter();
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(ex.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Finds the template by its text, not by reference, and flips it; ExecuteFilter runs even
        /// when the argument is not an exclude model.
        /// </summary>
        public ICommand OnOffExcludeCommand
        {
            get
            {
                return new DelegateCommand(obj =>
                {
                    try
                    {
                        if (obj is SettingSiteMapExcludeModel template)
                        {
                            var exclude = Excludes.FirstOrDefault(x => x.Template == template.Template) ?? throw new Exception("Что-то пошло не так...");
                            exclude.IsEnable = !exclude.IsEnable;

                            _settingService.Settings.LLMS.Excludes = [.. Excludes];
                            _settingService.Save().Wait();
                        }

                        ExecuteFilter();
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(ex.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Removes by reference; pages that only this template excluded have IsExcluded cleared by
        /// the refilter but stay deselected.
        /// </summary>
        public ICommand DeleteExcludeCommand
        {
            get
            {
                return new DelegateCommand(obj =>
                {
                    try
                    {
                        if (obj is SettingSiteMapExcludeModel template)
                        {
                            Excludes.Remove(template);

                            _settingService.Settings.LLMS.Excludes = [.. Excludes];
                            _settingService.Save().Wait();
                        }

                        ExecuteFilter();
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(ex.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
        }

        /// <summary>
        /// The result is ignored here; a chosen folder is saved through the FolderPath setter.
        /// </summary>
        public ICommand FolderBrowserDialogCommand
        {
            get { return new DelegateCommand(_ =>
            {
                FolderBrowser();
            }); }
        }

        /// <summary>
        /// Returns true only when a folder is picked; a cancel or an error returns false, so
        /// SaveCommand can stop.
        /// </summary>
        private bool FolderBrowser()
        {
            try
            {
                using var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();

                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    FolderPath = folderBrowserDialog.SelectedPath;
                    return true;
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return false;
        }

        /// <summary>
        /// Checks that the saved folder exists before opening it in Explorer.
        /// </summary>
        private void OpenExportFolder()
        {
            try
            {
                if (!Directory.Exists(_settingService.Settings.LLMS.FolderPath))
                {
                    throw new Exception("Не верный путь к каталогу");
                }

                Process.Start("explorer.exe", _settingService.Settings.LLMS.FolderPath);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Asks for a folder only when none is set, and a cancelled dialog ends the command; the
        /// export and the database save then run side by side and the command waits for both, so
        /// the stored selection is replaced even when the export stops early.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return new DelegateCommandAsync(async _ =>
            {
                if (string.IsNullOrWhiteSpace(FolderPath) && !FolderBrowser())
                {
                    return;
                }

                var exportTask = Task.Run(async () =>
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(FolderPath))
                        {
                            throw new Exception("Укажите каталог для соранения карты сайта");
                        }

                        if (!Directory.Exists(FolderPath))
                        {
                            throw new Exception("Этого каталога не существует");
                        }

                        // Pages stay in path order, and at most 1000 selected pages are written.
                        var pages = Pages.Where(x => x.IsActive).Take(1000).ToArray();

                        if (pages.Length == 0)
                        {
                            throw new Exception("Не выбрано ни одной страницы");
                        }

                        // Looks only in the folder itself, not in subfolders, for a file named
                        // llms.txt, so files[0] is that file.
                        var files = Directory.GetFiles(FolderPath, "llms.txt");

                        if (files.Length != 0)
                        {
                            // Declining keeps the existing file and ends the export; a failed
                            // delete shows a message and ends it too.
                            if (CustomMessageBox.Show($"В выбранной директории есть файл \n\n{string.Join("\n", files)}\n\nЗаменить?", "Опаньки...", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                try
                                {
                                    File.Delete(files[0]);
                                }
                                catch (Exception)
                                {
                                    CustomMessageBox.Show("Файл 'llms.txt' не удалось заменить, возможно он занят другим процессом...\n\nЗакройте приложения которые его используют и повторите операцию.", "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }
                        }

                        StringBuilder content = new();
                        // The heading and intro use the first selected page's title and
                        // description.
                        content.Append($"# {pages[0].Title}");
                        content.Append("\n> Файл сгенерирован инструментом: FriendlySpider: https://llms-generator.example/");
                        content.Append($"\n\n{pages[0].Description}");
                        content.Append("\n\n## Основные страницы");

                        // Each link joins the site URL from settings with the page's Url, so the
                        // trailing slash follows AddSlashToEndAddress.
                        var baseUrl = _settingService.Settings.Website.Url;

                        foreach (var page in pages)
                        {
                            // Each entry is a Markdown list link followed by the page description.
                            content.Append($"\n- [{page.Title}]({baseUrl}{page.Url}): {page.Description}");
                        }

                        // The footer holds the local time of generation.
                        content.Append($"\n\n---\n*Создано: {DateTime.Now:yyyy-MM-dd HH:mm:ss}*");

                        // OpenOrCreate does not truncate; any existing llms.txt was deleted above,
                        // so the file starts empty.
                        await using var fs = new FileStream(System.IO.Path.Combine(FolderPath, "llms.txt"), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        // With Encoding.UTF8 the writer puts a byte order mark at the start of the
                        // new file.
                        await using StreamWriter sw = new(fs, Encoding.UTF8);
                        sw.Write(content.ToString());

                        if (CustomMessageBox.Show($"Файл 'llms.txt' успешно сгенерирована.\n\nОткрыть папку с файлами?", "Ура!", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                        {
                            OpenExportFolder();
                        }
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(ex.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });

                var saveTask = Save();

                await Task.WhenAll([exportTask, saveTask]);
            }); }
        }

        /// <summary>
        /// Replaces the whole stored selection in one transaction: it deletes every row, then
        /// inserts the Id, title and description of every active page, with no 1000 cap here. Any
        /// error rolls back to the previous selection and is not reported.
        /// </summary>
        private async Task Save()
        {
            await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async (ProjectDbContext db) =>
            {
                var tran = await db.Database.BeginTransactionAsync();

                try
                {
                    // The delete runs in the database at once, inside the transaction, before the
                    // new rows are added.
                    await db.GeneratorLLMS.ExecuteDeleteAsync();

                    await db.GeneratorLLMS.AddRangeAsync(Pages.Where(x => x.IsActive).Select(x => new WC.Data.Entities.GeneratorLLMS
                    {
                        Id = x.Id,
                        Title = x.Title,
                        Description = x.Description,
                    }));

                    await db.SaveChangesAsync();

                    await tran.CommitAsync();
                }
                catch
                {
                    await tran.RollbackAsync();
                }
                finally
                {
                    if (tran != null)
                    {
                        await tran.DisposeAsync();
                    }
                }
            });
        }
    }
}
