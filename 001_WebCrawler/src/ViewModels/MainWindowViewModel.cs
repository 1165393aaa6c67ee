/*
 * Drives the main window of a site crawler. It loads a crawled project through the injected
 * services, turns the data into observable lists for the report grids, and exposes commands to
 * add, open and delete projects, search and filter those lists, export them to CSV, show details
 * of one page and open addresses in the browser. Load fills the services in parallel and builds
 * the redirect tree, then runs ReloadData on the UI dispatcher, which rebuilds every list through
 * the Get* helpers. Each search or alert-filter command replaces one list with a subset and sets
 * its IsExistFilter* flag, and the Reset* commands use that flag to restore the full list.
 * AppState flags decide whether the close handlers of the add-project and indexing dialogs reload
 * anything.
 */
using MaterialDesignThemes.Wpf;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Tools;
using WebCrawler.Dialogs;
using WebCrawler.Extensions;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Models.MainWindow;
using WebCrawler.Models.Project;
using WebCrawler.Services;
using WebCrawler.Tools;
using WebCrawler.Views;

namespace WebCrawler.ViewModels
{
    /// <summary>
    /// Change notifications are raised by property name through OnPropertyChanged. Many members
    /// below replace a whole collection and then notify, so bindings switch to the new instance
    /// instead of tracking changes to single items.
    /// </summary>
    public class MainWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Services kept for the life of the view model. SettingService.Settings belongs to the
        /// open project, and its Website.Url is the base that page paths are joined to throughout
        /// this class.
        /// </summary>
        private readonly SettingService _settingService;
        private readonly ProjectService _projectService;
        private readonly AlertService _alertService;
        private readonly RobotsService _robotsService;
        private readonly DataService _dataService;
        private readonly ExportService _exportService;
        private readonly NewsService _newsService;
        private readonly FeedbackService _feedbackService;

        /// <summary>
        /// Stores the services and then runs three startup steps in order: the license dialog, the
        /// project menu read from the database, and the news feed. licenseService is used only here
        /// and is not kept. LoadNews is started without being awaited, so the constructor returns
        /// before the news arrives and NewsList stays null until then.
        /// </summary>
        public MainWindowViewModel(SettingService settingService, 
                                   ProjectService projectService, 
                                   AlertService alertService, 
									DataService dataService, 
                                   RobotsService robotsService, 
                                   ExportService exportService, 
                                   LicenseService licenseService, 
                                   NewsService newsService, 
                                   FeedbackService feedbackService)
        {
            _settingService = settingService;
            _projectService = projectService;
            _alertService = alertService;
            _dataService = dataService;
            _robotsService = robotsService;
            _exportService = exportService;
            _newsService = newsService;
            _feedbackService = feedbackService;

            licenseService.OpenLicenseDialog();

            ReloadMenuProjects();

            LoadNews();
        }
        #region Отчеты по страницам

        /// <summary>
        /// Lists bound to the report grids. Commands below replace them with new instances and then
        /// raise a change for the property name, so a binding that still holds the old collection
        /// needs that notification to see the new data.
        /// </summary>
        public ObservableCollection<ProjectPageModel> Pages { get; set; } = new ObservableCollection<ProjectPageModel>();
        public ObservableCollection<PageInternalModel> InternalPages { get; set; } = new ObservableCollection<PageInternalModel>();
        public ObservableCollection<PageExternalModel> ExternalPages { get; set; } = new ObservableCollection<PageExternalModel>();
        public ObservableCollection<PageRedirectModel> Redirects { get; set; } = new ObservableCollection<PageRedirectModel>();
        public ObservableCollection<PageFileModel> Files { get; set; } = new ObservableCollection<PageFileModel>();
        public ObservableCollection<PageErrorModel> Errors { get; set; } = new ObservableCollection<PageErrorModel>();
        /// <summary>
        /// Alert tree with node and sub-entry IsActive marks. ResetActiveFilter clears the marks
        /// and the alert filter commands set one.
        /// </summary>
        public ObservableCollection<ContentAlertTreeViewModel> ContentAlert { get; set; } = new ObservableCollection<ContentAlertTreeViewModel>();
        /// <summary>
        /// Detail panel for one selected row. The PageInfoWorker overloads clear it with ClearAll
        /// and refill it, and it is also cleared by ReloadData and by deleting the open project.
        /// </summary>
        public PageInfoModel PageInfo { get; set; } = new PageInfoModel();

        #endregion

        #region Меню проектов

        /// <summary>
        /// Full list of saved projects, rebuilt in place by ReloadMenuProjects.
        /// PopupProjectMenuItems is either this same instance, when the address box is empty, or a
        /// filtered copy made by FilterProjects.
        /// </summary>
        public ObservableCollection<CustomMenuItemModel> ProjectMenuItems { get; set; } = new ObservableCollection<CustomMenuItemModel>();
        public ObservableCollection<CustomMenuItemModel> PopupProjectMenuItems { get; set; } = new ObservableCollection<CustomMenuItemModel>();

        #endregion

        #region Свойства приложения

        /// <summary>
        /// Holds only the site part of the title. The getter adds the program name and version
        /// around it.
        /// </summary>
        private string _windowTitle = string.Empty;
        public string WindowTitle
        {
            get => $"SEO Friendly Spider{(string.IsNullOrEmpty(_windowTitle) ? string.Empty : " - " + _windowTitle)} v{Assembly.GetExecutingAssembly().GetName().Version?.ToString(2).Replace(',', '.')} (BETA)";
            // Only this class sets the title. Load sets it to the site address and
            // DeleteProjectCommand empties it.
            private set
            {
                _windowTitle = value;
                OnPropertyChanged(nameof(WindowTitle));
            }
        }

        private int _mainTabControlSelectedIndex;
        /// <summary>
        /// Index of the selected report tab. The alert filter commands set 0 after refilling Pages,
        /// 1 after InternalPages and 3 after Redirects.
        /// </summary>
        public int MainTabControlSelectedIndex
        {
            get => _mainTabControlSelectedIndex;
            set
            {
                _mainTabControlSelectedIndex = value;
                OnPropertyChanged(nameof(MainTabControlSelectedIndex));
            }
        }
        #endregion

        #region Кнопка добавления проекта
        private string _addNewSiteUrl = string.Empty;
        public string AddNewSiteUrl
        {
            get => _addNewSiteUrl;
            set
            {
                _addNewSiteUrl = value.ToLower().Trim();

                FilterProjects();

                OnPropertyChanged(nameof(AddNewSiteUrl));
            }
        }

        private bool _isLoadAddNewSite;
        /// <summary>
        /// True while AddNewSiteCommand works. It is set back to false after the command's try and
        /// catch, whether or not an error occurred.
        /// </summary>
        public bool IsLoadAddNewSite
        {
            get => _isLoadAddNewSite;
            set
            {
                _isLoadAddNewSite = value;
                OnPropertyChanged(nameof(IsLoadAddNewSite));
            }
        }

        /// <summary>
        /// Each read of this property builds a new command. The dialog opens in the DialogHost
        /// named RootDialog, and any exception from showing it is swallowed.
        /// </summary>
        public ICommand OpenDialogAddProjectCommand =>
            new DelegateCommandAsync(async _ =>
            {
                try
                {
                    await DialogHost.Show(new AddProjectDialog(), "RootDialog", null, null, AddProjectClosedEventHandler);
                }
                catch (Exception) { }
            });

        /// <summary>
        /// Runs when the add-project dialog closes and does work only if
        /// AppState.IsHasBeenAddedProject is set. The flag is cleared first, so a later close
        /// without that flag does nothing. It then loads with the settings SettingService already
        /// holds, rebuilds the lists and menu, and offers the indexing dialog. Any failure is
        /// swallowed.
        /// </summary>
        private async void AddProjectClosedEventHandler(object sender, DialogClosedEventArgs eventArgs)
        {
            try
            {
                if (AppState.IsHasBeenAddedProject)
                {
                    AppState.IsHasBeenAddedProject = false;

                    // Load without a name does not load settings by name. It uses whatever
                    // settings SettingService holds at this point.
                    await Load();
                    await ReloadData();
                    ReloadMenuProjects();
                    await ExecuteRunIndexingDialog();
                }
            }
            catch { }
        }

        /// <summary>
        /// Enabled only while the address box has text. The text is normalised to a site root, and
        /// then either a different site is added or opened, or the open site just gets the indexing
        /// dialog.
        /// </summary>
        public ICommand AddNewSiteCommand =>
            new DelegateCommandAsync(async _ =>
            {
                try
                {
                    IsLoadAddNewSite = true;
                    // The Uri constructor throws for text without a scheme, such as "site.test".
                    // That lands in the catch below and shows the invalid-address message. The
                    // same catch also receives failures from the loading steps and shows the same
                    // message for them.
                    Uri uri = new(AddNewSiteUrl);
                    string siteUrl = uri.Scheme switch
                    {
                        "http" when uri.Port == 80 => $"{uri.Scheme}://{uri.Host}",
                        "https" when uri.Port == 443 => $"{uri.Scheme}://{uri.Host}",
                        _ => $"{uri.Scheme}://{uri.Host}:{uri.Port}",
                    };

                    // The open project's own address skips loading and only opens indexing. Any
                    // other site is added, or opened if it exists, and then fully reloaded.
                    if (string.IsNullOrEmpty(_settingService.Settings.Website.Url) || siteUrl != _settingService.Settings.Website.Url)
                    {
                        // Returns whether a new project was created. Load below is called without
                        // a name, so it works with the settings this call leaves selected.
                        var isNewProject = await _settingService.AddOrOpenIsNew(siteUrl);

                        await Load();
                        await ReloadData();
                        ReloadMenuProjects();
                        await ExecuteRunIndexingDialog();
                        AddNewSiteUrl = string.Empty;

                        // Only a project that did not exist before is reported through the
                        // feedback service.
                        if (isNewProject)
                            _feedbackService.SendAddNewProject();
                    }
                    else if (!string.IsNullOrEmpty(_settingService.Settings.Website.Url))
                    {
                        // Reached when the address matches the open project. The data is already
                        // loaded, so only the indexing dialog is shown and the box is emptied.
                        await ExecuteRunIndexingDialog();
                        AddNewSiteUrl = string.Empty;
                    }
                }
                catch
                {
                    CustomMessageBox.Show("Некорректно указан адрес сайта", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                IsLoadAddNewSite = false;
            }, _ => !string.IsNullOrEmpty(AddNewSiteUrl));

        public ICommand ClearAddNewSiteUrlCommand => new DelegateCommand(_ => AddNewSiteUrl = string.Empty);

        #endregion

        #region Комманды экспорта данных

        public ICommand ExportPagesCommand =>
            new DelegateCommand(_ =>
            {
                try
                {
                    if (Pages != null && Pages.Count > 0)
                    {
                        // The collection expression spreads the single header row first and the
                        // data rows after it into one list.
                        List<string[]> data = [.. new List<string[]>() { 
                                            new string[] { "", "Адрес страницы", "Статус", "Время отклика (ms)", "Время загрузки (ms)", "Что блокирует поисковую индексацию", "Критические ошибки", "Не критические ошибки", "Рекомендации", "<meta name='canonical'>", "<title>", "<meta name='description'>", "<h1>" }
                                        }, .. Pages.OrderBy(x => x.UrlNormalized)
                                .Select((x, i) => new[] { (i + 1).ToString(), _settingService.Settings.Website.Url + x.UrlNormalized, x.StatusCode.ToString(), x.ResponseTime.ToString(), x.IsInternal ? x.DownloadTime + string.Empty : string.Empty, x.WhoProhibitsIndexing ?? string.Empty, x.AlertErrorCount.ToString(), x.AlertWarningCount.ToString(), x.AlertRecommendationCount.ToString(), x.ContentMetaCanonical ?? string.Empty, x.ContentTitle ?? string.Empty, x.ContentMetaDescription ?? string.Empty, x.ContentTagH1 ?? string.Empty })];

                        _exportService.SaveCsv(data, "Список страниц сайта");
                    }
                }
                catch { /* ignored */ }
            }, _ => Pages != null && Pages.Count > 0);

        /// <summary>
        /// Same layout as the page export, but with both the original and the normalized link and
        /// no site prefix. Rows follow the normalized path, so one page reached through several
        /// original links gives adjacent rows.
        /// </summary>
        public ICommand ExportInternalPagesCommand =>
            new DelegateCommand(_ =>
            {
                try
                {
                    if (InternalPages != null && InternalPages.Count > 0)
                    {
                        List<string[]> data = [.. new List<string[]>() { 
                                            new string[] { "", "Ссылка (оригинальная)", "Ссылка (нормализована)", "Статус", "Время отклика (ms)", "Время загрузки (ms)", "Атрибут <a rel='...'>", "Что блокирует поисковую индексацию" } 
                                        }, .. InternalPages.OrderBy(x => x.UrlNormalized)
                                .Select((x, i) => new[] { (i + 1).ToString(), x.UrlOriginal, x.UrlNormalized, x.StatusCode.ToString(), x.ResponseTime.ToString(), x.DownloadTime + string.Empty, x.Rel ?? string.Empty, x.WhoProhibitsIndexing ?? string.Empty })];

                        _exportService.SaveCsv(data, "Список внутренних ссылок сайта");
                    }
                }
                catch { /* ignored */ }
            }, _ => InternalPages != null && InternalPages.Count > 0);

        /// <summary>
        /// Rows are ordered by status code, not by address. OrderBy is stable, so rows with equal
        /// codes keep their list order.
        /// </summary>
        public ICommand ExportExternalPagesCommand =>
            new DelegateCommand(_ =>
            {
                try
                {
                    if (ExternalPages != null && ExternalPages.Count > 0)
                    {
                        List<string[]> data = [.. new List<string[]>(){
                                            new string[] { "", "Адрес", "Статус", "Время отклика (мс)", "Атрибут <a rel='...'>" }
                                        }, .. ExternalPages.OrderBy(x => x.StatusCode)
                                .Select((x, i) => new[] { (i + 1).ToString(), x.UrlOriginal, x.StatusCode.ToString(), x.ResponseTime.ToString(), x.Rel ?? string.Empty })];

                        _exportService.SaveCsv(data, "Список внешних ссылок сайта");
                    }
                }
                catch { /* ignored */ }
            }, _ => ExternalPages != null && ExternalPages.Count > 0);

        /// <summary>
        /// The hop column is the length of Pathway, and the end-point columns read EndPoint. An
        /// exception from any missing value goes to the empty catch, and no file is written.
        /// </summary>
        public ICommand ExportRedirectsCommand =>
            new DelegateCommand(_ =>
            {
                try
                {
                    if (Redirects != null && Redirects.Count > 0)
                    {
                        List<string[]> data = [.. new List<string[]>(){
                                            new string[] { "", "Адрес", "Статус", "Количество перенаправлений до конечного пункта", "Адрес конечного пункта", "Статус конечного пункта", "Время загрузки/отклика (мс)", "Атрибут <a rel='...'>", "Что блокирует поисковую индексацию" }
                                        }, .. Redirects.OrderBy(x => x.StatusCode)
                                .Select((x, i) => new[] { (i + 1).ToString(), x.UrlOriginal, x.StatusCode.ToString(), x.Pathway.Length.ToString(), x.EndPoint.Path, x.EndPoint.StatusCode.ToString(), x.EndPoint.ResponseTime.ToString(), x.Rel ?? string.Empty, x.WhoProhibitsIndexing ?? string.Empty })];

                        _exportService.SaveCsv(data, "Список редиректов сайта");
                    }
                }
                catch { /* ignored */ }
            }, _ => Redirects != null && Redirects.Count > 0);

        /// <summary>
        /// File size goes through FileSizeFriendlyViewer, and the modification time uses the format
        /// yyyy.MM.dd HH:mm:ss. Download time stays blank for external files. Rows are ordered by
        /// status code.
        /// </summary>
        public ICommand ExportFilesCommand => 
            new DelegateCommand(_ =>
            {
                try
                {
                    if (Files != null && Files.Count > 0)
                    {
                        List<string[]> data = [..new List<string[]>(){
                                            new string[] { "", "Адрес", "Тип файла", "Вес файла", "Последнее изменение", "Статус", "Время отклика (мс)", "Время загрузки (ms)", "Атрибут <a rel='...'>", "Что блокирует поисковую индексацию" }
                                        }, .. Files.OrderBy(x => x.StatusCode)
                                .Select((x, i) => new[] { (i + 1).ToString(), x.UrlOriginal, x.ContentType ?? string.Empty, x.ContentLength.FileSizeFriendlyViewer(), $"{x.LastModified:yyyy.MM.dd HH:mm:ss}", x.StatusCode.ToString(), x.ResponseTime.ToString(), x.IsInternal ? x.DownloadTime + string.Empty : string.Empty, x.Rel ?? string.Empty, x.WhoProhibitsIndexing ?? string.Empty })];

                        _exportService.SaveCsv(data, "Список Файлов сайта");
                    }
                }
                catch { /* ignored */ }
            }, _ => Files != null && Files.Count > 0);

        /// <summary>
        /// Broken-link rows are ordered by status code. The command is enabled only while the
        /// Errors list has rows.
        /// </summary>
        public ICommand ExportErrorsCommand => 
            new DelegateCommand(_ =>
            {
                try
                {
                    if (Errors != null && Errors.Count > 0)
                    {
                        List<string[]> data = [.. new List<string[]>(){
                                            new string[] { "", "Адрес", "Статус", "Атрибут <a rel='...'>", "Что блокирует поисковую индексацию" }
                                        }, .. Errors.OrderBy(x => x.StatusCode)
                                .Select((x, i) => new[] { (i + 1).ToString(), x.UrlOriginal, x.StatusCode.ToString(), x.Rel ?? string.Empty, x.WhoProhibitsIndexing ?? string.Empty })];

                        _exportService.SaveCsv(data, "Список битых ссылок");
                    }
                }
                catch { /* ignored */ }
            }, _ => Errors != null && Errors.Count > 0);

        #endregion

        #region Комманда фильтрации
        private bool _isExistFilterPages;
        /// <summary>
        /// True while the Pages grid shows a subset from a search or an alert filter. GetPages sets
        /// it back to false when it returns the full list, and ResetFilterPagesCommand acts only
        /// while it is true. The flags below play the same role for their own lists.
        /// </summary>
        public bool IsExistFilterPages
        {
            get => _isExistFilterPages;
            set
            {
                _isExistFilterPages = value;
                OnPropertyChanged(nameof(IsExistFilterPages));
            }
        }

        private bool _isExistFilterInternalPages;
        public bool IsExistFilterInternalPages
        {
            get => _isExistFilterInternalPages;
            set
            {
                _isExistFilterInternalPages = value;
                OnPropertyChanged(nameof(IsExistFilterInternalPages));
            }
        }

        private bool _isExistFilterExternalPages;
        public bool IsExistFilterExternalPages
        {
            get => _isExistFilterExternalPages;
            set
            {
                _isExistFilterExternalPages = value;
                OnPropertyChanged(nameof(IsExistFilterExternalPages));
            }
        }

        private bool _isExistFilterRedirects;
        public bool IsExistFilterRedirects
        {
            get => _isExistFilterRedirects;
            set
            {
                _isExistFilterRedirects = value;
                OnPropertyChanged(nameof(IsExistFilterRedirects));
            }
        }

        private bool _isExistFilterFiles;
        public bool IsExistFilterFiles
        {
            get => _isExistFilterFiles;
            set
            {
                _isExistFilterFiles = value;
                OnPropertyChanged(nameof(IsExistFilterFiles));
            }
        }

        bool _isExistFilterErrors;
        public bool IsExistFilterErrors
        {
            get => _isExistFilterErrors;
            set
            {
                _isExistFilterErrors = value;
                OnPropertyChanged(nameof(IsExistFilterErrors));
            }
        }

        /// <summary>
        /// Does nothing unless a filter is active. It clears the alert tree marks, restores the
        /// full page list and empties the search box. GetPages already clears the flag, and it is
        /// set false again here before the box is emptied.
        /// </summary>
        public ICommand ResetFilterPagesCommand => new DelegateCommand(_ => 
        {
            if (IsExistFilterPages)
            {
                ResetActiveFilter();
                
                Pages = new(GetPages());

                OnPropertyChanged(nameof(Pages));

                IsExistFilterPages = false;
                SearchInPagesText = string.Empty;
            }
        });

        public ICommand ResetFilterInternalPagesCommand => new DelegateCommand(_ =>
        {
            if (IsExistFilterInternalPages)
            {
                ResetActiveFilter();

                InternalPages = new(GetInternalPages());

                OnPropertyChanged(nameof(InternalPages));

                IsExistFilterInternalPages = false;
                SearchInInternalPagesText = string.Empty;
            }
        });

        public ICommand ResetFilterExternalPagesCommand => new DelegateCommand(_ =>
        {
            if (IsExistFilterExternalPages)
            {
                ResetActiveFilter();

                ExternalPages = new(GetExternalPages());

                OnPropertyChanged(nameof(ExternalPages));

                IsExistFilterExternalPages = false;
                SearchInExternalPagesText = string.Empty;
            }
        });

        public ICommand ResetFilterRedirectsCommand => new DelegateCommand(_ =>
        {
            if (IsExistFilterRedirects)
            {
                ResetActiveFilter();

                // Redirects come straight from the tree built during Load, or from an empty array
                // before any load.
                Redirects = new(_projectService.TreeRedirects ?? []);

                OnPropertyChanged(nameof(Redirects));

                IsExistFilterRedirects = false;
                SearchInRedirectsText = string.Empty;
            }
        });

        public ICommand ResetFilterFilesCommand => new DelegateCommand(_ =>
        {
            if (IsExistFilterFiles)
            {
                ResetActiveFilter();

                Files = new(GetFilePages());

                OnPropertyChanged(nameof(Files));

                IsExistFilterFiles = false;
                SearchInFileText = string.Empty;
            }
        });

        public ICommand ResetFilterErrorsCommand => new DelegateCommand(_ =>
        {
            if (IsExistFilterErrors)
            {
                ResetActiveFilter();

                Errors = new(GetErrorPages());

                OnPropertyChanged(nameof(Errors));

                IsExistFilterErrors = false;
                SearchInErrorsText = string.Empty;
            }
        });
        #endregion

        #region Поиск по всем страницам

        private string _searchInPagesText = string.Empty;
        public string SearchInPagesText
        {
            get => _searchInPagesText;
            set
            {
                _searchInPagesText = string.IsNullOrWhiteSpace(_settingService.Settings.Website.Url) ?
                                        value :
                                        value.Replace(_settingService.Settings.Website.Url, string.Empty);

                OnPropertyChanged(nameof(SearchInPagesText));
            }
        }

        public ICommand ClearSearchInPagesTextCommand => new DelegateCommand(_ =>
        {
            SearchInPagesText = string.Empty;
        });
        /// <summary>
        /// Always starts from the full page list, so a new search replaces the previous one instead
        /// of narrowing it. Matching is a case-insensitive substring test on the normalized path,
        /// and an empty box shows all pages.
        /// </summary>
        public ICommand ExecuteSearchInPagesCommand => new DelegateCommand(_ =>
        {
            ResetActiveFilter();

            var filteringData = GetPages();
            if (!string.IsNullOrEmpty(SearchInPagesText) && filteringData is { Length: > 0 })
            {
                Pages = new(filteringData.Where(x => x.UrlNormalized.Contains(SearchInPagesText, StringComparison.InvariantCultureIgnoreCase)));
            }
            else
            {
                Pages = new(filteringData ?? Array.Empty<ProjectPageModel>());
            }

            // The flag tests for whitespace while the filter above tests for emptiness, so text of
            // only spaces still filters but leaves this flag false.
            IsExistFilterPages = !string.IsNullOrWhiteSpace(SearchInPagesText);

            OnPropertyChanged(nameof(Pages));
        });
        #endregion

        #region Поиск по внутренним страницам

        private string _searchInInternalPagesText = string.Empty;
        public string SearchInInternalPagesText
        {
            get => _searchInInternalPagesText;
            set
            {
                _searchInInternalPagesText = value;
                OnPropertyChanged(nameof(SearchInInternalPagesText));
            }
        }

        public ICommand ClearSearchInInternalPagesTextCommand => new DelegateCommand(_ =>
        {
            SearchInInternalPagesText = string.Empty;
        });

        /// <summary>
        /// Starts from the full internal link list and keeps rows whose original or normalized link
        /// contains the text, ignoring case with ordinal comparison.
        /// </summary>
        public ICommand ExecuteSearchInInternalPagesCommand => new DelegateCommand(_ =>
        {
            ResetActiveFilter();

            var filteringData = GetInternalPages();
            if (!string.IsNullOrEmpty(SearchInInternalPagesText) && filteringData is { Length: > 0 })
            {
                InternalPages = new(filteringData.Where(x => x.UrlOriginal.Contains(SearchInInternalPagesText, StringComparison.OrdinalIgnoreCase)
                                                            || x.UrlNormalized.Contains(SearchInInternalPagesText, StringComparison.OrdinalIgnoreCase)));
            }
            else
            {
                InternalPages = new(filteringData ?? Array.Empty<PageInternalModel>());
            }

            IsExistFilterInternalPages = !string.IsNullOrWhiteSpace(SearchInInternalPagesText);

            OnPropertyChanged(nameof(InternalPages));
        });
        #endregion

        #region Поиск по внешним страницам
        private string _searchInExternalPagesText = string.Empty;
        public string SearchInExternalPagesText
        {
            get => _searchInExternalPagesText;
            set
            {
                _searchInExternalPagesText = value;
                OnPropertyChanged(nameof(SearchInExternalPagesText));
            }
        }

        public ICommand ClearSearchInExternalPagesTextCommand => new DelegateCommand(_ =>
        {
            SearchInExternalPagesText = string.Empty;
        });

        /// <summary>
        /// Starts from the full external list and matches the text only against the original
        /// address, ignoring case.
        /// </summary>
        public ICommand ExecuteSearchInExternalPagesCommand => new DelegateCommand(_ =>
        {
            ResetActiveFilter();

            var filteringData = GetExternalPages();
            if (!string.IsNullOrEmpty(SearchInExternalPagesText) && filteringData is { Length: > 0 })
            {
                ExternalPages = new(filteringData.Where(x => x.UrlOriginal.Contains(SearchInExternalPagesText, StringComparison.OrdinalIgnoreCase)));
            }
            else
            {
                ExternalPages = new(filteringData ?? Array.Empty<PageExternalModel>());
            }

            IsExistFilterExternalPages = !string.IsNullOrWhiteSpace(SearchInExternalPagesText);

            OnPropertyChanged(nameof(ExternalPages));
        });
        #endregion

        #region Поиск по редиректам
        private string _searchInRedirectsText = string.Empty;
        public string SearchInRedirectsText
        {
            get => _searchInRedirectsText;
            set
            {
                _searchInRedirectsText = value;
                OnPropertyChanged(nameof(SearchInRedirectsText));
            }
        }

        public ICommand ClearSearchInRedirectsTextCommand => new DelegateCommand(_ =>
        {
            SearchInRedirectsText = string.Empty;
        });

        /// <summary>
        /// Searches the redirect tree built by Load, matching only UrlOriginal. Before any load the
        /// tree is null, and an empty array is used in its place.
        /// </summary>
        public ICommand ExecuteSearchInRedirectsCommand => new DelegateCommand(_ =>
        {
            ResetActiveFilter();

            var filteringData = _projectService.TreeRedirects ?? [];
            if (!string.IsNullOrEmpty(SearchInRedirectsText) && filteringData is { Length: > 0 })
            {
                Redirects = new(filteringData.Where(x => x.UrlOriginal.Contains(SearchInRedirectsText, StringComparison.OrdinalIgnoreCase)));
            }
            else
            {
                Redirects = new(filteringData);
            }

            IsExistFilterRedirects = !string.IsNullOrWhiteSpace(SearchInRedirectsText);

            OnPropertyChanged(nameof(Redirects));
        });
        #endregion

        #region Поиск по файлам
        private string _searchInFileText = string.Empty;
        public string SearchInFileText
        {
            get => _searchInFileText;
            set
            {
                _searchInFileText = value;
                OnPropertyChanged(nameof(SearchInFileText));
            }
        }

        public ICommand ClearSearchInFilesTextCommand => new DelegateCommand(_ =>
        {
            SearchInFileText = string.Empty;
        });

        /// <summary>
        /// Starts from the full file list and matches the text only against the original address,
        /// ignoring case.
        /// </summary>
        public ICommand ExecuteSearchInFilesCommand => new DelegateCommand(_ =>
        {
            ResetActiveFilter();

            var filteringData = GetFilePages();
            if (!string.IsNullOrEmpty(SearchInFileText) && filteringData is { Length: > 0 })
            {
                Files = new(filteringData.Where(x => x.UrlOriginal.Contains(SearchInFileText, StringComparison.OrdinalIgnoreCase)));
            }
            else
            {
                Files = new(filteringData);
            }

            IsExistFilterFiles = !string.IsNullOrWhiteSpace(SearchInFileText);

            OnPropertyChanged(nameof(Files));
        });
        #endregion

        #region Поиск по битым ссылкам
        private string _searchInErrorsText = string.Empty;
        public string SearchInErrorsText
        {
            get => _searchInErrorsText;
            set 
            {
                _searchInErrorsText = value;
                OnPropertyChanged(nameof(SearchInErrorsText));
            }
        }

        public ICommand ClearSearchInErrorsTextCommand => new DelegateCommand(_ =>
        {
            SearchInErrorsText = string.Empty;
        });

        /// <summary>
        /// Starts from the full broken-link list and matches the original address with a
        /// culture-invariant, case-insensitive comparison.
        /// </summary>
        public ICommand ExecuteSearchInErrorsCommand => new DelegateCommand(_ =>
        {
            ResetActiveFilter();

            var filteringData = GetErrorPages();
            if (!string.IsNullOrEmpty(SearchInErrorsText) && filteringData is { Length: > 0 })
            {
                Errors = new(filteringData.Where(x => x.UrlOriginal.Contains(SearchInErrorsText, StringComparison.InvariantCultureIgnoreCase)));
            }
            else
            {
                Errors = new(filteringData);
            }

            IsExistFilterErrors = !string.IsNullOrWhiteSpace(SearchInErrorsText);

            OnPropertyChanged(nameof(Errors));
        });
        #endregion

        #region Комманды работы с карточкой страниц

        private bool _isLoad;
        /// <summary>
        /// Set to true at the start of Load's background work and back to false at its end, after
        /// an error too.
        /// </summary>
        public bool IsLoad
        {
            get => _isLoad;
            set
            {
                _isLoad = value;
                OnPropertyChanged(nameof(IsLoad));
            }
        }

        private int _loadProgressPercent;
        /// <summary>
        /// Progress of Load from 0 to 100, raised in fixed steps whose sum is 100.
        /// </summary>
        public int LoadProgressPercent
        {
            get => _loadProgressPercent;
            set
            {
                _loadProgressPercent = value;
                OnPropertyChanged(nameof(LoadProgressPercent));
            }
        }

        /// <summary>
        /// With text in the address box, the popup gets a new collection of the menu items whose
        /// header contains that text, ignoring case. With an empty box, it shares the
        /// ProjectMenuItems instance itself, so later changes to that list show up in the popup
        /// directly. Because AddNewSiteUrl is lower-cased, typing "site" still matches a header
        /// "My-Site.test".
        /// </summary>
        private void FilterProjects()
        {
            if (AddNewSiteUrl is { Length: > 0 })
            {
                PopupProjectMenuItems = new(ProjectMenuItems.Where(x => x.Header.Contains(AddNewSiteUrl, StringComparison.InvariantCultureIgnoreCase)));
            }
            else
            {
                PopupProjectMenuItems = ProjectMenuItems;
            }

            OnPropertyChanged(nameof(PopupProjectMenuItems));
        }

        /// <summary>
        /// Reads every project row from the application database, rebuilds the menu list in place
        /// and then refilters the popup. Items keep the order the query returns them in, and each
        /// item's header is the project name.
        /// </summary>
        private void ReloadMenuProjects()
        {
            var projects = _dataService.ApplicationDbContext.Projects.ToList();

            ProjectMenuItems.Clear();

            foreach (var project in projects)
            {
                var menuItem = new CustomMenuItemModel() { Id = project.Id, Header = project.Name };

                // The icon bytes are decoded with System.Drawing and re-encoded as PNG into a new
                // stream, which becomes the source of a WPF BitmapImage. If the bytes cannot be
                // decoded, the error is swallowed and the item has no icon.
                if (project.Icon != null)
                {
                    try
                    {
                        var iconStream = new MemoryStream(project.Icon);
                        using (var bitmap = new System.Drawing.Bitmap(iconStream))
                        {
                            var pngStream = new MemoryStream();
                            bitmap.Save(pngStream, ImageFormat.Png);
                            // The stream is rewound so BitmapImage reads the PNG from its start,
                            // because Save leaves the position at the end.
                            pngStream.Position = 0;

                            menuItem.BitmapImage = new BitmapImage();
                            menuItem.BitmapImage.BeginInit();
                            // With OnLoad, EndInit reads the whole image into memory at once, so
                            // the image does not depend on the stream afterwards.
                            menuItem.BitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            menuItem.BitmapImage.StreamSource = pngStream;
                            menuItem.BitmapImage.EndInit();
                            menuItem.Icon = new System.Windows.Controls.Image() { Source = menuItem.BitmapImage };
                        }
                    }
                    catch { /* ignored */ }
                }

                ProjectMenuItems.Add(menuItem);
            }

            FilterProjects();
        }

        /// <summary>
        /// Opens the clicked project by its menu header, which is the project name. The address box
        /// is emptied first, so the popup shows all projects again.
        /// </summary>
        public ICommand OpenProjectWithSelectedItemCommand => new DelegateCommandAsync(async (obj) =>
        {
            if (obj is CustomMenuItemModel item)
            {
                AddNewSiteUrl = string.Empty;
                await Load(item.Header);
            }
        });

        /// <summary>
        /// Behaves exactly like OpenProjectWithSelectedItemCommand.
        /// </summary>
        public ICommand OpenProjectCommand => new DelegateCommandAsync(async (obj) =>
        {
            if (obj is CustomMenuItemModel item)
            {
                AddNewSiteUrl = string.Empty;
                await Load(item.Header);
            }
        });

        /// <summary>
        /// Asks for confirmation, then removes the project's database and rebuilds the menu. If the
        /// deleted project is the one open, it first clears the services, the settings, every list
        /// and the detail panel, and empties the title, so nothing on screen still shows the
        /// removed data. Errors, including any from the database removal, appear in a message box.
        /// </summary>
        public ICommand DeleteProjectCommand => new DelegateCommandAsync(async (obj) =>
        {
            try
            {
                if (obj is CustomMenuItemModel item && 
                    CustomMessageBox.Show("Вы действительно хотите удалить проект?", "Удаление проекта '" + item.Header +"'", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The open project is recognised by comparing ids, not names, against the
                    // current settings.
                    if (item.Id == _settingService.Settings.Id)
                    {
                        _projectService.Clear();
                        _robotsService.Robots.Clear();
                        _settingService.Settings.Clear();

                        Pages.Clear();
                        InternalPages.Clear();
                        ExternalPages.Clear();
                        Files.Clear();
                        Redirects.Clear();
                        Errors.Clear();
                        PageInfo.ClearAll();
                        ContentAlert.Clear();

                        OnPropertyChanged(nameof(Pages));
                        OnPropertyChanged(nameof(InternalPages));
                        OnPropertyChanged(nameof(ExternalPages));
                        OnPropertyChanged(nameof(Files));
                        OnPropertyChanged(nameof(Redirects));
                        OnPropertyChanged(nameof(Errors));
                        OnPropertyChanged(nameof(PageInfo));
                        OnPropertyChanged(nameof(ContentAlert));

                        WindowTitle = string.Empty;
                    }

                    await _dataService.RemoveDataBaseAsync(item.Id);
                    ReloadMenuProjects();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        /// <summary>
        /// Opens the product's web site in the browser through OpenUrlInBrowser.
        /// </summary>
        public ICommand GoToSiteCommand => new DelegateCommandAsync(async _ =>
        {
            await OpenUrlInBrowser(new Uri("https://product-site.example"));
        });

        /// <summary>
        /// Accepts a row object or a plain string from the view. An object is handled by the first
        /// type test it passes, so the order of these tests decides which branch runs for an object
        /// that matches several. Relative paths are joined to the site's base Uri, and the Uri(Uri,
        /// string) constructor uses the second part unchanged when it is already absolute.
        /// </summary>
        public ICommand OpenInBrowserCommand => new DelegateCommandAsync(async (x) =>
        {
            try
            {
                if (x is PageInternalModel internalPage)
                {
                    var uri = new Uri(_settingService.Settings.Website.Uri, internalPage.UrlNormalized);
                    await OpenUrlInBrowser(uri);
                }
                else if (x is PageRedirectModel redirectPage)
                {
                    // Redirect rows open the first address in their Pathway. It is not joined to
                    // the base, so it has to be absolute.
                    await OpenUrlInBrowser(new Uri(redirectPage.Pathway[0].Path));
                }
                else if (x is PageFileModel filePage)
                {
                    var uri = new Uri(_settingService.Settings.Website.Uri, filePage.UrlNormalized);
                    await OpenUrlInBrowser(uri);
                }
                else if (x is PageBaseModel basePage)
                {
                    // Rows without an original address are ignored.
                    if (!string.IsNullOrEmpty(basePage.UrlOriginal))
                    {
                        var uri = new Uri(_settingService.Settings.Website.Uri, basePage.UrlOriginal);
                        await OpenUrlInBrowser(uri);
                    }
                }
                else if (x is ProjectPageModel projectPage)
                {
                    var uri = new Uri(_settingService.Settings.Website.Uri, projectPage.UrlNormalized);
                    await OpenUrlInBrowser(uri);
                }
                else if (x is string url)
                {
                    var uri = new Uri(_settingService.Settings.Website.Uri, url);
                    await OpenUrlInBrowser(uri);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        /// <summary>
        /// Sends the clicked row to the PageInfoWorker overload for its type. Redirect rows are
        /// tested first, so they get the view with the redirect chain.
        /// </summary>
        public ICommand OpenPageInfoCommand => new DelegateCommand(x =>
        {
            try
            {
                if (x is PageRedirectModel redirectPage)
                {
                    PageInfoWorker(redirectPage);
                }
                else if (x is PageBaseModel basePage)
                {
                    PageInfoWorker(basePage);
                }
                else if (x is ProjectPageModel projectPage)
                {
                    PageInfoWorker(projectPage);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        /// <summary>
        /// Fills the detail panel for a link row. The row's UrlId must exist in UrlDictionary,
        /// otherwise an error box is shown. Every dictionary entry with the same path and the same
        /// nofollow setting counts as the same link, so a page containing any of those ids is
        /// listed. For example, if ids 7 and 12 both hold "/contact" without nofollow, a page that
        /// contains only id 12 is still listed for a row with UrlId 7.
        /// </summary>
        public void PageInfoWorker(PageBaseModel page)
        {
            try
            {
                PageInfo.ClearAll();

                if(_projectService.Project.UrlDictionary == null || !_projectService.Project.UrlDictionary.TryGetValue(page.UrlId, out var resUrl))
                    throw new Exception("Нет такого адреса в хранилище");

                // Collects every id that refers to the same path with the same nofollow value, so
                // the search below covers every stored form of this link.
                var urlList = _projectService.Project.UrlDictionary.Values.Where(x => x.Path == resUrl.Path && x.NoFollow == resUrl.NoFollow).ToArray();

                PageInfo.PresentInPages = _projectService.Project.Pages?.Where(x => x != null 
                                                                            && x.IsInternal 
                                                                            && x.ContentUrlIdHashSetInPage != null
                                                                            && urlList.Any(a => x.ContentUrlIdHashSetInPage.Contains(a.Id))).Select(s => _settingService.Settings.Website.Url + s.UrlNormalized).ToList() ?? []; 

                // Finds the page record by the row's Id. If none matches, reading its links throws
                // and the catch shows the error.
                var currentPage = _projectService.Project.Pages?.FirstOrDefault(x => x.Id == page.Id);
                var urlListInPage = new List<string>();
                // Collects the paths of all links found on this page. Ids missing from the
                // dictionary are skipped.
                if (currentPage.ContentUrlIdHashSetInPage is { Count: > 0 }) {

                    foreach (var item in currentPage.ContentUrlIdHashSetInPage)
                    {
                        if (_projectService.Project.UrlDictionary.TryGetValue(item, out var val))
                            urlListInPage.Add(val.Path);
                    }
                }
                PageInfo.UrlListInPage = urlListInPage;

                // ErrorCount adds up the Count of each alert group, so groups of 2 and 3 give 5.
                PageInfo.Errors = _alertService.GetAlertsByPageId(page.Id);
                PageInfo.ErrorCount = PageInfo.Errors.Sum(x => x.Count);

                PageInfo.RefreshSelectedTab();
                OnPropertyChanged(nameof(PageInfo));
            }
            catch(Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills the detail panel for a row of the Pages grid. Pages that link here are found
        /// through the row's own UrlOriginalIdArray, not by comparing paths. Links on the page come
        /// from its ContentUrlIdHashSetInPage, and similar pages come from the project's
        /// PageComparisons table.
        /// </summary>
        public void PageInfoWorker(ProjectPageModel page)
        {
            var projectUrl = _settingService.Settings.Website.Url;

            try
            {
                PageInfo.ClearAll();

                PageInfo.PresentInPages = _projectService.Project.Pages?.Where(x => x != null
                                                                            && x.IsInternal 
                                                                            && x.ContentUrlIdHashSetInPage != null
                                                                            && page.UrlOriginalIdArray.Any(a => x.ContentUrlIdHashSetInPage.Contains(a))).Select(s => projectUrl + s.UrlNormalized).ToList() ?? []; 

                var urlListInPage = new List<string>();
                if (page.ContentUrlIdHashSetInPage is { Count: > 0 })
                {
                    foreach (var item in page.ContentUrlIdHashSetInPage)
                    {
                        // UrlDictionary may be null here. The null-conditional call then yields
                        // false and the link is skipped.
                        if (_projectService.Project.UrlDictionary?.TryGetValue(item, out var val) ?? false)
                            urlListInPage.Add(val.Path);
                    }
                }
                PageInfo.UrlListInPage = urlListInPage;

                // Opens the project database named by the settings Id and disposes it at the end
                // of the block.
                using (var dbContext = new WC.Data.ProjectDbContext(_settingService.Settings.Id.ToString()))
                {
                    var duplicates = dbContext.PageComparisons.Where(x => x.PageId == page.Id).ToList();
                    if (duplicates is { Count: > 0 })
                    {
                        // Each match becomes the target page's full address and its percentage.
                        // The "0.##" format keeps at most two decimals, so 87.5 shows as "87.5",
                        // 90 as "90" and 66.666 as "66.67". A target id missing from Pages leaves
                        // only the site address.
                        PageInfo.IdenticalPages = duplicates.Select(x => new KeyValuePair<string, string>(projectUrl + _projectService.Project.Pages?.FirstOrDefault(f => f.Id == x.TargetPageId)?.UrlNormalized!, x.MatchPercentage.ToString("0.##"))).ToList();
                    }

                    PageInfo.Errors = _alertService.GetAlertsByPageId(page.Id);
                    PageInfo.ErrorCount = PageInfo.Errors.Sum(x => x.Count);

                    PageInfo.RefreshSelectedTab();
                    OnPropertyChanged(nameof(PageInfo));
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Uses the same lookup of linking pages as the link overload, and adds the redirect chain
        /// copied from Pathway. Links on the page and similar pages are not filled.
        /// </summary>
        public void PageInfoWorker(PageRedirectModel page)
        {
            try
            {
                PageInfo.ClearAll();

                if (_projectService.Project.UrlDictionary == null || !_projectService.Project.UrlDictionary.TryGetValue(page.UrlId, out var resUrl))
                    throw new Exception("Нет такого адреса в хранилище");

                var urlList = _projectService.Project.UrlDictionary.Values.Where(x => x.Path == resUrl.Path && x.NoFollow == resUrl.NoFollow).ToArray();

                PageInfo.PresentInPages = _projectService.Project.Pages?.Where(x => x != null && x.IsInternal 
                                                                            && x.ContentUrlIdHashSetInPage != null
                                                                            && urlList.Any(a => x.ContentUrlIdHashSetInPage.Contains(a.Id))).Select(s => _settingService.Settings.Website.Url + s.UrlNormalized).ToList() ?? []; 

                PageInfo.Errors = _alertService.GetAlertsByPageId(page.Id);
                PageInfo.RedirectList = new(page.Pathway);
                PageInfo.ErrorCount = PageInfo.Errors.Sum(x => x.Count);

                PageInfo.RefreshSelectedTab();
                OnPropertyChanged(nameof(PageInfo));
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It clears all marks in the alert tree, marks the clicked
        /// node, replaces Pages with the pages for that alert type, switches to the first tab and
        /// sets the flag so the filter can be reset.
        /// </summary>
        public ICommand PageFilteringByAlertTypeCommand => new DelegateCommandAsync(async (obj) => 
        {
            await Task.Run(() => 
            {
                try
                {
                    if (obj is ContentAlertTreeViewModel item)
                    {
                        ResetActiveFilter();
                        item.IsActive = true;

                        Pages = new(_projectService.GetPagesByFilter(new FilterPageModel() { ContentAlertType = item.Type }));

                        OnPropertyChanged(nameof(Pages));

                        MainTabControlSelectedIndex = 0;
                        IsExistFilterPages = true;
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
        });

        public ICommand PageFilteringByAlertCodeCommand => new DelegateCommandAsync(async (obj) => 
        { 
            await Task.Run(() => 
            {
                try
                {
                    if (obj is AlertItemModel item)
                    {
                        ResetActiveFilter();
                        item.IsActive = true;

                        // The alert code chooses the grid. Codes 1100 to 1109 and 5003 filter
                        // internal links on tab 1, codes 1500 to 1599 filter redirects on tab 3,
                        // and any other code filters pages on tab 0. For example, 1105 goes to
                        // internal links, 1110 to pages and 1550 to redirects.
                        if ((item.Code >= 1100 && item.Code < 1110) || item.Code == 5003)
                        {
                            InternalPages = new(_projectService.GetInternalUrlsByFilter(new FilterPageInternalModel() { ContentAlertCode = item.Code }));

                            OnPropertyChanged(nameof(InternalPages));

                            MainTabControlSelectedIndex = 1;
                            IsExistFilterInternalPages = true;
                        }
                        else if (item.Code >= 1500 && item.Code < 1600)
                        {
                            Redirects = new(_projectService.GetRedirectsByFilter(new FilterPageModel() { ContentAlertCode = item.Code }));

                            OnPropertyChanged(nameof(Redirects));

                            MainTabControlSelectedIndex = 3;
                            IsExistFilterRedirects = true;
                        }
                        else
                        {
                            Pages = new(_projectService.GetPagesByFilter(new FilterPageModel() { ContentAlertCode = item.Code }));

                            OnPropertyChanged(nameof(Pages));

                            MainTabControlSelectedIndex = 0;
                            IsExistFilterPages = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
        });

        /// <summary>
        /// Clears the IsActive mark on every top node of the alert tree and on each entry of its
        /// Dictionary. Searches and alert filters call this before marking or showing anything new.
        /// </summary>
        private void ResetActiveFilter()
        {
            foreach (var item in ContentAlert)
            {
                item.IsActive = false;

                foreach (var subitem in item.Dictionary)
                {
                    subitem.Value.IsActive = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Enabled only once a site address is set.
        /// </summary>
        public ICommand OpenWindowIndexingCommand => new DelegateCommandAsync(async _ => await ExecuteRunIndexingDialog(), _ => !string.IsNullOrEmpty(_settingService.Settings.Website.Url));

        /// <summary>
        /// Shows the indexing dialog in RootDialog and waits until it closes. Exceptions from
        /// showing it are swallowed.
        /// </summary>
        private async Task ExecuteRunIndexingDialog()
        {
            try
            {
                await DialogHost.Show(new IndexingDialog(), "RootDialog", null, ClosingEventHandler, ClosedEventHandler);
            }
            catch { /* ignored */ }

                    // Cancels closing while ScannerState is ordered after Stopped in
                    // ScannerStateStatus, so the dialog cannot close in those states.
                    void ClosingEventHandler(object sender, DialogClosingEventArgs eventArgs)
                    {
                        // Прерываем закрытия при работающем сканере
                        if (AppState.ScannerState > ScannerStateStatus.Stopped)
                            eventArgs.Cancel();
                    }

                    // After the dialog closes, reloads the project only when
                    // AppState.IsHasBeenRunScanner is set, then clears the flag. If Load throws,
                    // the flag stays set and a warning asks the user to reload the project.
                    async void ClosedEventHandler(object sender, DialogClosedEventArgs eventArgs)
                    {
                        try
                        {
                            if (AppState.IsHasBeenRunScanner)
                            {
                                await Load();
                                AppState.IsHasBeenRunScanner = false;
                            }
                        }
                        catch 
                        {
                            await CustomMessageBox.ShowAsync("Не удалось обновить данные в интерфейсе, перезагрузите проект.", "Внимание", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
        }

        /// <summary>
        /// Loads the project's data into the services and rebuilds the UI lists. With a name, the
        /// settings for that project are loaded first; without one, the settings SettingService
        /// already holds are used. The work runs on the thread pool, while the title and ReloadData
        /// go to the UI dispatcher. Any error shows a message box, and IsLoad is reset either way.
        /// </summary>
        private async Task Load(string projectName = null!)
        {
            _projectService.Clear();

            await Task.Run(async () =>
            {
                try
                {
                    if (projectName != null)
                        await _settingService.Load(projectName);

                    IsLoad = true;
                    LoadProgressPercent = 0;

                    // Progress is summed with an atomic counter because the five loaders below
                    // finish on separate threads in any order. The steps add 10, then 20, 20, 15,
                    // 5 and 20, then 10 after the redirect tree, for a total of 100.
                    AtomicCounter atomicCounter = new();

                    _projectService.Clear();

                    atomicCounter.Increment(10);
                    LoadProgressPercent = atomicCounter.Value;

                    // The alerts, pages, URL storage, redirects and robots data load in parallel.
                    // All of them must finish before the redirect tree is built.
                    await Task.WhenAll(
                        Task.Run(async () =>
                        {
                            await _alertService.Load();

                            atomicCounter.Increment(20);
                            LoadProgressPercent = atomicCounter.Value;
                        }),
                        Task.Run(async () =>
                        {
                            await _projectService.LoadPages();
                            atomicCounter.Increment(20);
                            LoadProgressPercent = atomicCounter.Value;
                        }),
                        Task.Run(async () =>
                        {
                            await _projectService.LoadUrlStorage();

                            atomicCounter.Increment(15);
                            LoadProgressPercent = atomicCounter.Value;
                        }),
                        Task.Run(async () =>
                        {
                            await _projectService.LoadRedirects();

                            atomicCounter.Increment(5);
                            LoadProgressPercent = atomicCounter.Value;
                        }),
                        Task.Run(async () =>
                        {
                            await _robotsService.Load();

                            atomicCounter.Increment(20);
                            LoadProgressPercent = atomicCounter.Value;
                        }));

                    // The redirect tree needs both the loaded project and the settings, so it is
                    // built only after every load has finished.
                    _projectService.TreeRedirects = await Task.Run(() => TreeRedirectBuilder.BuildTreeRedirects(_projectService.Project, _settingService.Settings));

                    atomicCounter.Increment(10);
                    LoadProgressPercent = atomicCounter.Value;

                    // The title and the list rebuild are sent to the UI dispatcher, because this
                    // code runs on a pool thread.
                    await Application.Current.Dispatcher.BeginInvoke(async () =>
                    {
                        WindowTitle = _settingService.Settings.Website.Url;

                        await ReloadData();
                    });
                }
                catch
                {
                    await CustomMessageBox.ShowAsync("Ошибка загрузки данных", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // Reached after success and after the error box alike, so the loading state always
                // ends.
                IsLoad = false;
            });
        }

        /// <summary>
        /// Opens the sitemap generator as a modal window. It is enabled only while the Pages grid
        /// has rows.
        /// </summary>
        public ICommand OpenWindowSiteMapGeneratorCommand => new DelegateCommand(_ => new SiteMapGeneratorWindow().ShowDialog(),
                                                                                _ => Pages != null && Pages.Count > 0);

        /// <summary>
        /// Opens the LLMS generator as a modal window, with the same enabling rule as the sitemap
        /// generator.
        /// </summary>
        public ICommand OpenWindowGeneratorLLMSCommand => new DelegateCommand(_ => 
                                                                {
                                                                    GeneratorLLMSWindow window = new();

                                                                    window.ShowDialog();
                                                                },
                                                                _ => Pages != null && Pages.Count > 0);
        /// <summary>
        /// Keeps the search dialog in a field and shows it in RootDialog. It is enabled only while
        /// the Pages grid has rows, and errors from showing it are swallowed.
        /// </summary>
        public ICommand OpenSearchCommand => new DelegateCommandAsync(async _ => 
        {            
            try
            {
                _searchDialog = new SearchDialog();

                await DialogHost.Show(_searchDialog, "RootDialog");
            }
            catch (Exception) { }

        }, _ => Pages != null && Pages.Count > 0);
        private SearchDialog _searchDialog;

        /// <summary>
        /// Empties every list and the detail panel, then rebuilds the seven lists from the loaded
        /// project in parallel. Each task replaces its collection and raises its change. Each Get*
        /// helper clears its filter flag, so any active search or alert filter ends here, although
        /// the search boxes keep their text.
        /// </summary>
        private async Task ReloadData()
        {
            Pages.Clear();
            InternalPages.Clear();
            ExternalPages.Clear();
            Files.Clear();
            Redirects.Clear();
            Errors.Clear();
            ContentAlert.Clear();
            PageInfo.ClearAll();

            await Task.WhenAll(Task.Run(() => 
            { 
                Pages = new(GetPages());

                OnPropertyChanged(nameof(Pages));
            }),
            Task.Run(() => 
            { 
                InternalPages = new(GetInternalPages());

                OnPropertyChanged(nameof(InternalPages));
            }),
            Task.Run(() =>
            { 
                ExternalPages = new(GetExternalPages());

                OnPropertyChanged(nameof(ExternalPages));
            }),
            Task.Run(() => 
            { 
                Redirects = new(GetRedirectsPages());

                OnPropertyChanged(nameof(Redirects));
            }),
            Task.Run(() => 
            { 
                Files = new(GetFilePages());

                OnPropertyChanged(nameof(Files));
            }),
            Task.Run(() => 
            { 
                Errors = new(GetErrorPages()); 

                OnPropertyChanged(nameof(Errors));
            }),
            Task.Run(() => 
            { 
                ContentAlert = new(_alertService.GetAlertTreeView());

                OnPropertyChanged(nameof(ContentAlert));
            }));
        }

        /// <summary>
        /// Takes pages with status 400 or above and makes one row per original link id in
        /// UrlOriginalIdArray. A page reached through three different original addresses therefore
        /// gives three rows with the same Id. Rel is "nofollow" or an empty string.
        /// </summary>
        private PageErrorModel[] GetErrorPages()
        {
            IsExistFilterErrors = false;
            return _projectService.Project.Pages?.Where(x => x.StatusCode >= 400).SelectMany(sm => sm.UrlOriginalIdArray.Select(s =>
            {
                _projectService.Project.UrlDictionary!.TryGetValue(s, out var url);
                return new PageErrorModel()
                {
                    Id = sm.Id,
                    UrlId = url.Id,
                    UrlOriginal = url.Path,
                    UrlNormalized = sm.UrlNormalized,
                    StatusCode = sm.StatusCode,
                    ResponseTime = sm.ResponseTime,
                    Attempts = sm.Attempts,
                    Rel = url.NoFollow ? "nofollow" : string.Empty,
                    WhoProhibitsIndexing = sm.WhoProhibitsIndexing,
                    Error = sm.Error
                };
            })).ToArray() ?? [];
        }

        /// <summary>
        /// Clears the redirect filter flag and returns the tree built by Load, or an empty array.
        /// </summary>
        private PageRedirectModel[] GetRedirectsPages()
        {
            IsExistFilterRedirects = false;
            return _projectService.TreeRedirects ?? [];
        }

        /// <summary>
        /// Takes every page, internal or external, whose content type is set and is not
        /// "text/html", with one row per original link id. The comparison is exact, so only the
        /// bare value "text/html" is excluded.
        /// </summary>
        private PageFileModel[] GetFilePages()
        {
            IsExistFilterFiles = false;
            return _projectService.Project.Pages?.Where(x => !string.IsNullOrEmpty(x.ContentType) && x.ContentType != "text/html")
                                                 .SelectMany(sm => sm.UrlOriginalIdArray.Select(s =>
                                                 {
                                                     _projectService.Project.UrlDictionary!.TryGetValue(s, out var url);

                                                     return new PageFileModel()
                                                     {
                                                         Id = sm.Id,
                                                         UrlId = url.Id,
                                                         UrlOriginal = url.Path,
                                                         UrlNormalized = sm.UrlNormalized,
                                                         ContentType = sm.ContentType,
                                                         ContentLength = sm.ContentLength,
                                                         LastModified = sm.LastModified,
                                                         StatusCode = sm.StatusCode,
                                                         ResponseTime = sm.ResponseTime,
                                                         DownloadTime = sm.DownloadTime,
                                                         IsInternal = sm.IsInternal,
                                                         Attempts = sm.Attempts,
                                                         Rel = url.NoFollow ? "nofollow" : null,
                                                         WhoProhibitsIndexing = sm.WhoProhibitsIndexing,
                                                         Error = sm.Error
                                                     };
                                                 })).ToArray() ?? [];
        }

        /// <summary>
        /// Takes every page not marked internal, whatever its type or status, with one row per
        /// original link id.
        /// </summary>
        private PageExternalModel[] GetExternalPages()
        {
            IsExistFilterExternalPages = false;
            return _projectService.Project.Pages?.Where(x => !x.IsInternal).SelectMany(sm => sm.UrlOriginalIdArray.Select(s =>
            {
                _projectService.Project.UrlDictionary!.TryGetValue(s, out var url);

                return new PageExternalModel()
                {
                    Id = sm.Id,
                    UrlId = url.Id,
                    UrlOriginal = url.Path,
                    StatusCode = sm.StatusCode,
                    ContentLength = sm.ContentLength,
                    ResponseTime = sm.ResponseTime,
                    DownloadTime = sm.DownloadTime,
                    IsInternal = sm.IsInternal,
                    Rel = url.NoFollow ? "nofollow" : null,
                    Error = sm.Error
                };
            })).ToArray() ?? [];
        }

        /// <summary>
        /// Takes every internal page, with one row per original link id. This method uses the
        /// dictionary indexer, so an id missing from UrlDictionary throws KeyNotFoundException
        /// instead of giving a row.
        /// </summary>
        private PageInternalModel[] GetInternalPages()
        {
            IsExistFilterInternalPages = false;
            return _projectService.Project.Pages?.Where(x => x.IsInternal).SelectMany(sm => sm.UrlOriginalIdArray.Select(originalId =>
            {
                var url = _projectService.Project.UrlDictionary![originalId];

                return new PageInternalModel()
                {
                    Id = sm.Id,
                    UrlId = url.Id,
                    UrlOriginal = url.Path,
                    UrlNormalized = sm.UrlNormalized,
                    StatusCode = sm.StatusCode,
                    ContentLength = sm.ContentLength,
                    ResponseTime = sm.ResponseTime,
                    DownloadTime = sm.DownloadTime,
                    IsInternal = sm.IsInternal,
                    WhoProhibitsIndexing = sm.WhoProhibitsIndexing,
                    Rel = url.NoFollow ? "nofollow" : null,
                    Error = sm.Error
                };
            })).ToArray() ?? [];
        }

        /// <summary>
        /// Keeps internal pages whose type is exactly "text/html" and whose status is 2xx: 200 and
        /// 204 are included, 301 and 404 are not. Each selected page goes through SetAlertToPage
        /// before the array is returned, so alert data is attached here. The result is never null.
        /// </summary>
        private ProjectPageModel[] GetPages()
        {
            var pages = _projectService.Project.Pages?.Where(x => x is { 
                IsInternal: true, 
                ContentType: "text/html", StatusCode: >= 200 and < 300 }).ToArray() ?? [];
            
            if (pages != null && pages.Length > 0)
            {
                foreach (var item in pages)
                {
                    _alertService.SetAlertToPage(item);
                }
            }

            IsExistFilterPages = false;
            return pages!;
        }

        /// <summary>
        /// News items from NewsService. The value is null until LoadNews completes.
        /// </summary>
        public NewsItemModel[] NewsList
        {
            get => _newsList;
            private set
            {
                _newsList = value;
                OnPropertyChanged(nameof(NewsList));
            }
        }
        private NewsItemModel[] _newsList;

        /// <summary>
        /// Fetches the news list and assigns it through the private setter, which raises the change
        /// for the view.
        /// </summary>
        private async Task LoadNews() => NewsList = await _newsService.GetNewsList();

        #region Служебные методы

        /// <summary>
        /// Starts the address through the shell, so the system's default handler for the scheme
        /// opens it. The address string comes from the GetCustomAbsolutePath extension. The work
        /// runs on the thread pool, and a failure shows a message box.
        /// </summary>
        public async Task OpenUrlInBrowser(Uri uri)
        {
            await Task.Run(() => 
            {
                try
                {
                    var psi = new ProcessStartInfo();
                    psi.FileName = uri.GetCustomAbsolutePath();
                    psi.UseShellExecute = true;

                    Process.Start(psi);
                }
                catch(Exception)
                {
                    CustomMessageBox.Show("Не удалось открыть веб сайт", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
        }
        #endregion
    }
}
