/*
 * Runs a full-text search over the stored pages of the current project and lists the matching page
 * URLs. RunCommand reads SearchTarget and the search type kept in SettingService, builds a
 * parameterized LIKE query against the project database obtained through DataService, and maps the
 * matching page ids to URLs via the pages in ProjectService.Project. It then replaces
 * SearchResult. GoToCommand opens a chosen URL in the browser with a text fragment built from the
 * same SearchTarget. IsLoad is raised for the duration of a search and cleared on every exit path.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore;
using WC.Data.Entities;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Services;
using WebCrawler.Tools;

namespace WebCrawler.ViewModels;

public class SearchWindowViewModel : ObservableObject
{
    /// <summary>
    /// The search type lives in these shared settings, so it persists across windows and is saved
    /// on each change.
    /// </summary>
    private readonly SettingService _settingService;
    private readonly ProjectService _projectService;
    private readonly DataService _dataService;


    #region Свойства

    private bool _isLoad;
    private string? _searchTarget = string.Empty;

    /// <summary>
    /// Replaced wholesale rather than mutated, so each replacement is followed by a SearchResult
    /// change notification.
    /// </summary>
    public ObservableCollection<string> SearchResult { get; set; } = [];

    #endregion Свойства

    public SearchWindowViewModel(SettingService settingService, ProjectService projectService, DataService dataService)
    {
        _settingService = settingService;
        _projectService = projectService;
        _dataService = dataService;
    }


    #region SearchData

    public bool IsLoad
    {
        get => _isLoad;
        set { _isLoad = value; OnPropertyChanged(nameof(IsLoad)); }
    }

    /// <summary>
    /// The field starts as an empty string and the setter takes a non-null string, so the
    /// null-forgiving getter holds unless a binding pushes null.
    /// </summary>
    public string SearchTarget
    {
        get => _searchTarget!;
        set { _searchTarget = value; OnPropertyChanged(nameof(SearchTarget)); }
    }

    public SettingSearchType SettingSearchType
    {
        get => _settingService.Settings.Search.Type;

        set
        {
            _settingService.Settings.Search.Type = value;
            // Blocks the calling thread until the settings are written, so the new type is on disk
            // before the notification fires.
            _settingService.Save().Wait();
            OnPropertyChanged(nameof(SettingSearchType));
        }
    }


    /// <summary>
    /// Each read of a command property builds a new DelegateCommand instance.
    /// </summary>
    public ICommand ClearCommand => new DelegateCommand(_ =>
    {
        SearchTarget = string.Empty;
    });

    public ICommand RunCommand => new DelegateCommand(obj =>
    {
        if (string.IsNullOrWhiteSpace(SearchTarget))
        {
            return;
        }

        // Mixed operators are refused because the query builder below joins all terms with a
        // single AND or OR.
        if (SearchTarget.IndexOf("&&", StringComparison.InvariantCulture) > -1 &&
            SearchTarget.IndexOf("||", StringComparison.InvariantCulture) > -1)
        {
            CustomMessageBox.Show("Нельзя использовать одновременно логические операции '&&' и '||'",
                "Внимание",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        IsLoad = true;

        try
        {
            // The callback receives the project's database context for the settings Id; it sets
            // IsLoad back to false after its work completes.
            _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async (WC.Data.ProjectDbContext db) =>
            {
                await Task.Run(() =>
                {
                    HashSet<int>? idHashSet = null;
                    // The pattern is lowercased and trimmed here, so terms reach the query
                    // lowercased.
                    var pattern = SearchTarget!.ToLower().Trim();
                    string filter;
                    object[] parameters;

                    // OnlyText searches the Text column of ContentSelective; any other type
                    // searches the HtmlRaw column of Contents.
                    if (SettingSearchType == SettingSearchType.OnlyText)
                    {
                        if (pattern.IndexOf("&&", StringComparison.InvariantCulture) > -1)
                        {
                            // Example: "cat && dog" splits into "cat" and "dog". The filter
                            // becomes "Text LIKE {0} AND Text LIKE {1}" with parameters "%cat%"
                            // and "%dog%". FromSqlRaw turns the placeholders into database
                            // parameters.
                            var terms = pattern.Split("&&", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                            // Input such as "&&" passes the blank check yet yields no terms; this
                            // exits the background work and leaves SearchResult unchanged.
                            if (terms.Length == 0) return;
                            filter = string.Join(" AND ", terms.Select((_, i) => $"{nameof(ContentSelective.Text)} LIKE {{{i}}}"));
                            parameters = terms.Select(x => (object)$"%{x}%").ToArray();
                        }
                        else if (pattern.IndexOf("||", StringComparison.InvariantCulture) > -1)
                        {
                            var terms = pattern.Split("||", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                            if (terms.Length == 0) return;
                            filter = string.Join(" OR ", terms.Select((_, i) => $"{nameof(ContentSelective.Text)} LIKE {{{i}}}"));
                            parameters = terms.Select(x => (object)$"%{x}%").ToArray();
                        }
                        else
                        {
                            // Without an operator the whole pattern is one substring term, e.g.
                            // "cat" gives "%cat%".
                            filter = $"{nameof(ContentSelective.Text)} LIKE {{0}}";
                            parameters = [$"%{pattern}%"];
                        }

                        // Duplicate page ids collapse in the set, so each page is listed once.
                        idHashSet = db.ContentSelective
                            .FromSqlRaw($"SELECT {nameof(ContentSelective.PageId)} FROM {nameof(ContentSelective)} WHERE {filter}", parameters)
                            .Select(x => x.PageId)
                            .ToHashSet();
                    }
                    else
                    {
                        if (pattern.IndexOf("&&", StringComparison.InvariantCulture) > -1)
                        {
                            var terms = pattern.Split("&&", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                            if (terms.Length == 0) return;
                            filter = string.Join(" AND ", terms.Select((_, i) => $"{nameof(Content.HtmlRaw)} LIKE {{{i}}}"));
                            parameters = terms.Select(x => (object)$"%{x}%").ToArray();
                        }
                        else if (pattern.IndexOf("||", StringComparison.InvariantCulture) > -1)
                        {
                            var terms = pattern.Split("||", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                            if (terms.Length == 0) return;
                            filter = string.Join(" OR ", terms.Select((_, i) => $"{nameof(Content.HtmlRaw)} LIKE {{{i}}}"));
                            parameters = terms.Select(x => (object)$"%{x}%").ToArray();
                        }
                        else
                        {
                            filter = $"{nameof(Content.HtmlRaw)} LIKE {{0}}";
                            parameters = [$"%{pattern}%"];
                        }

                        // The table name is the entity name plus "s", unlike the ContentSelective
                        // query above, which uses the name as is.
                        idHashSet = db.Contents
                            .FromSqlRaw($"SELECT {nameof(Content.PageId)} FROM {nameof(Content)}s WHERE {filter}", parameters)
                            .Select(x => x.PageId)
                            .ToHashSet();
                    }

                    // No matches clears the visible list instead of leaving the previous results.
                    if (idHashSet.Count == 0)
                    {
                        SearchResult = [];
                        OnPropertyChanged(nameof(SearchResult));
                        IsLoad = false;
                        return;
                    }

                    // When Pages is null, urls is null and the list becomes empty. Pages whose Id
                    // is not in the project are never shown.
                    string[]? urls = _projectService.Project.Pages?
                        .Where(x => idHashSet.Contains(x.Id))
                        .Select(x => UrlNormalized(x.UrlNormalized))
                        .ToArray();

                    SearchResult = new ObservableCollection<string>(urls ?? []);
                    OnPropertyChanged(nameof(SearchResult));
                });

                // Runs after the background work finishes, including after the early returns on an
                // empty term list.
                IsLoad = false;
            });
        }
        catch
        {
            // Reports exceptions that propagate out of the factory call and resets IsLoad so the
            // window is not left in the loading state.
            CustomMessageBox.Show("Что-то пошло не так!", "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            IsLoad = false;
        }
    });

    /// <summary>
    /// Stored URLs not starting with "http" (which also covers "https") are treated as relative and
    /// prefixed with Website.Url; e.g. "/about" becomes Website.Url followed by "/about".
    /// </summary>
    private string UrlNormalized(string url)
    {
        return url.StartsWith("http") ? url : _settingService.Settings.Website.Url + url;
    }

    public ICommand GoToCommand => new DelegateCommand(url =>
    {
        try
        {
            // A non-string command parameter is routed to the catch below, which shows the failure
            // message.
            if (url is not string uri) throw new Exception("Что-то пошло не так");

            // Only the first term is highlighted. It is taken untrimmed and in its original case,
            // e.g. "price || cost" yields "price ", which escapes to "price%20".
            var pattern = SearchTarget;
            if (pattern.IndexOf("&&", StringComparison.InvariantCulture) > -1)
            {
                pattern = pattern.Split("&&", StringSplitOptions.None).FirstOrDefault() ?? string.Empty;
            }
            else if (pattern.IndexOf("||", StringComparison.InvariantCulture) > -1)
            {
                pattern = pattern.Split("||", StringSplitOptions.None).FirstOrDefault() ?? string.Empty;
            }

            // The "#:~:text=" fragment asks the browser to scroll to and highlight the term, which
            // is percent-encoded together with the dash that the fragment syntax reserves.
            // UseShellExecute opens the address in the default browser.
            Process.Start(new ProcessStartInfo(uri + "#:~:text=" + Uri.EscapeDataString(pattern).Replace("-", "%2D")) { UseShellExecute = true });
        }
        catch (Exception)
        {
            CustomMessageBox.Show("Не удалось открыть страницу.", "Опаньки...",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    });

    #endregion SearchData
}
