/*
 * Drives the indexing window. Its Setting* properties read and write the scanner section of the
 * settings held by _settingService, and each change is saved. It also manages the robots.txt
 * options and the external-domain lists, and runs a scan. RunAsync first probes the site, clears
 * the project database and hands the crawl to the project service. Alongside the crawl, one
 * background loop copies counters from the crawl callback into bound properties every 100 ms, and
 * another drains finished pages from a queue into the database in batches of up to 100. After the
 * crawl it builds redirects, runs alert checks and writes the remaining data in parallel tasks.
 * Both loops poll IsRunning, which is derived from AppState, so the moment RunAsync sets the
 * stopped state is what ends them.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using Microsoft.EntityFrameworkCore.Storage;
using Tools.Extensions;
using WC.Data;
using WC.Data.Entities;
using WebCrawler.Extensions;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Models.WebScanner;
using WebCrawler.Services;
using WebCrawler.Tools;
using ContentSelective = WC.Data.Entities.ContentSelective;

namespace WebCrawler.ViewModels
{
    /// <summary>
    /// Bound to the indexing window. Each Setting* property forwards to
    /// _settingService.Settings.Scanner, so it has no backing field, and its getter always reflects
    /// the current settings object.
    /// </summary>
    public class IndexingWindowViewModel : ObservableObject
    {
        private readonly ProjectService _projectService;
        private readonly DataService _dataService;
        private readonly SettingService _settingService;
        private readonly RobotsService _robotsService;
        private readonly AlertService _alertService;
        /// <summary>
        /// RunAsync asks this factory for the named client "HttpClient-2"; the `using` declaration
        /// disposes it when RunAsync returns.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Starts with one informational hint so the window shows something before any scan.
        /// RunAsync later replaces it with snapshots taken from CrawlerLog.
        /// </summary>
        private List<CrawlerLogModel> _scanLog;
        /// <summary>
        /// Backing fields for the bound statistics. During a run they are written by the reset step
        /// in RunAsync and by the counter loop, never directly by the crawl callback.
        /// </summary>
        private int _pageCount;
        private int _pageCountExecuted;
        private int _pageCountInternal;
        private int _pageCountExternal;
        private int _pageCountRedirect;
        private int _pageCountFile;
        private int _pageCountError;
        private int _progress;
        /// <summary>
        /// Elapsed run time as hh:mm:ss text. It starts at 00:00:00 and is rewritten by the counter
        /// loop on every tick.
        /// </summary>
        private string _timer;

        /// <summary>
        /// Seeds the log and timer, stores the services and starts a robots reload. It then builds
        /// the two observable domain lists from the settings lists, so the view starts with the
        /// same items the settings hold.
        /// </summary>
        public IndexingWindowViewModel(ProjectService projectService, SettingService settingService,
            RobotsService robotsService, IHttpClientFactory httpClientFactory, DataService dataService,
            AlertService alertService)
        {
            _scanLog = [new CrawlerLogModel { Id = 0, Message = "Перед началом сканирования, рекомендую проверить мои настройки...", Type = CrawlerLogType.Info }];
            _timer = "00:00:00";

            _projectService = projectService;
            _settingService = settingService;
            _robotsService = robotsService;
            _httpClientFactory = httpClientFactory;
            _dataService = dataService;
            _alertService = alertService;
            ReloadRobots();

            // Later additions and removals are not mirrored automatically. The domain commands
            // below apply each change to both the observable list and the settings list.
            SettingWhiteListExternalDomains = new ObservableCollection<SettingScannerExternalDomainModel>(_settingService.Settings.Scanner.WhiteListExternalDomains);
            SettingBlackListExternalDomains = new ObservableCollection<SettingScannerExternalDomainModel>(_settingService.Settings.Scanner.BlackListExternalDomains);

        }

        #region Page Properties

        /// <summary>
        /// The keys of UserAgentList. SettingUserAgent normally holds one of these keys, although
        /// RunAsync also accepts a raw user-agent string in its place.
        /// </summary>
        public IEnumerable<string> UserAgentSource => _settingService.Settings.Scanner.UserAgentList.Select(x => x.Key);

        /// <summary>
        /// Setters in this region share one pattern: write into the settings, block on Save() with
        /// Wait() until it completes, then raise PropertyChanged. The wait happens on the calling
        /// thread, RunAsync included when it corrects the user agent.
        /// </summary>
        public string SettingUserAgent
        {
            get => _settingService.Settings.Scanner.UserAgent;
            set
            {
                _settingService.Settings.Scanner.UserAgent = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as milliseconds; RunAsync converts it with TimeSpan.FromMilliseconds for the HTTP
        /// client timeout.
        /// </summary>
        public int SettingTimeout
        {
            get => _settingService.Settings.Scanner.Timeout;
            set
            {
                _settingService.Settings.Scanner.Timeout = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        public int SettingProcessCount
        {
            get => _settingService.Settings.Scanner.TaskQuantity;
            set
            {
                _settingService.Settings.Scanner.TaskQuantity = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the neighbouring properties, this setter neither saves nor raises
        /// PropertyChanged; it only changes the value in memory.
        /// </summary>
        public int SettingProcessMaxCount
        {
            get => _settingService.Settings.Scanner.MaxTaskQuantity;
            set => _settingService.Settings.Scanner.MaxTaskQuantity = value;
        }

        public int SettingAttempts
        {
            get => _settingService.Settings.Scanner.Attempts;
            set
            {
                _settingService.Settings.Scanner.Attempts = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The image, script and CSS options are not separate flags. Each is membership of one enum
        /// value in AdditionallyCheckFiles: the getter tests Contains, and the setter adds or
        /// removes that value before saving.
        /// </summary>
        public bool SettingIsIndexingImageFile
        {
            get => _settingService.Settings.Scanner.AdditionallyCheckFiles.Contains(SettingScannerCheckFile.Image);
            set
            {
                if (value)
                {
                    _settingService.Settings.Scanner.AdditionallyCheckFiles.Add(SettingScannerCheckFile.Image);
                }
                else
                {
                    _settingService.Settings.Scanner.AdditionallyCheckFiles.Remove(SettingScannerCheckFile.Image);
                }
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        public bool SettingIsIndexingScriptFile
        {
            get => _settingService.Settings.Scanner.AdditionallyCheckFiles.Contains(SettingScannerCheckFile.JavaScript);
            set
            {
                if (value)
                {
                    _settingService.Settings.Scanner.AdditionallyCheckFiles.Add(SettingScannerCheckFile.JavaScript);
                }
                else
                {
                    _settingService.Settings.Scanner.AdditionallyCheckFiles.Remove(SettingScannerCheckFile.JavaScript);
                }
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        public bool SettingIsIndexingCssFile
        {
            get => _settingService.Settings.Scanner.AdditionallyCheckFiles.Contains(SettingScannerCheckFile.Css);
            set
            {
                if (value)
                {
                    _settingService.Settings.Scanner.AdditionallyCheckFiles.Add(SettingScannerCheckFile.Css);
                }
                else
                {
                    _settingService.Settings.Scanner.AdditionallyCheckFiles.Remove(SettingScannerCheckFile.Css);
                }
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The duplicate-page, canonical and robots-rule switches below follow the plain pattern:
        /// store the bool, save synchronously, then notify.
        /// </summary>
        public bool SettingIsChecksDuplicatePages
        {
            get => _settingService.Settings.Scanner.ChecksDuplicatePages;
            set
            {
                _settingService.Settings.Scanner.ChecksDuplicatePages = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        public bool SettingIsFollowCanonical
        {
            get => _settingService.Settings.Scanner.FollowCanonical;
            set
            {
                _settingService.Settings.Scanner.FollowCanonical = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        public bool SettingIsFollowXRobotsTagRules
        {
            get => _settingService.Settings.Scanner.FollowXRobotsTagRules;
            set
            {
                _settingService.Settings.Scanner.FollowXRobotsTagRules = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        public bool SettingIsFollowMetaRobotsRules
        {
            get => _settingService.Settings.Scanner.FollowMetaRobotsRules;
            set
            {
                _settingService.Settings.Scanner.FollowMetaRobotsRules = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        public bool SettingIsFollowRobotsFileRules
        {
            get => _settingService.Settings.Scanner.FollowRobotsFileRules;
            set
            {
                _settingService.Settings.Scanner.FollowRobotsFileRules = value;
                _settingService.Save().Wait();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both the local robots text and the switch that selects it call ReloadRobots after
        /// saving, so RobotsUserAgents is rebuilt from whatever source now applies.
        /// </summary>
        public string SettingRobotsLocalFile
        {
            get => _settingService.Settings.Scanner.RobotsLocalFile;
            set
            {
                _settingService.Settings.Scanner.RobotsLocalFile = value;
                _settingService.Save().Wait();
                ReloadRobots();
                OnPropertyChanged();
            }
        }

        public bool SettingIsUseRobotsLocalFile
        {
            get => _settingService.Settings.Scanner.UseRobotsLocalFile;
            set
            {
                _settingService.Settings.Scanner.UseRobotsLocalFile = value;
                _settingService.Save().Wait();
                ReloadRobots();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Awaits the robots service load, then builds one entry per agent name in the loaded
        /// robots data. Only the entry whose name equals the saved RobotsUserAgent is marked
        /// enabled; if none matches, all are disabled.
        /// </summary>
        private async Task ReloadRobots()
        {
            await _robotsService.Load();

            RobotsUserAgents = _robotsService.Robots.UserAgents.Select(x => new SettingRobotsUserAgent
            {
                UserAgent = x.Name,
                IsEnable = _settingService.Settings.Scanner.RobotsUserAgent == x.Name
            }).ToArray();

            // The array is replaced rather than edited in place, so this explicit notification is
            // what makes the view show the new list.
            OnPropertyChanged(nameof(RobotsUserAgents));
        }

        public SettingRobotsUserAgent[] RobotsUserAgents { get; set; }

        /// <summary>
        /// When a local robots text already exists, asks before overwriting it; answering No leaves
        /// it untouched. Otherwise fetches robots.txt from the site and assigns it through the
        /// property, which saves and reloads. Any exception, including one from the fetch, is shown
        /// in an error box.
        /// </summary>
        public ICommand ImportRobotsLocalFileCommand => new DelegateCommandAsync(async _ =>
        {
            try
            {
                if (!string.IsNullOrEmpty(SettingRobotsLocalFile))
                {
                    if (CustomMessageBox.Show("Сейчас будут сброшены все настройки локального robots.txt.\n\nПродолжить?", "Импортирование robots.txt", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                SettingRobotsLocalFile = await _robotsService.GetRobotsFileFromSite();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        /// <summary>
        /// A blank or whitespace-only local file needs no clearing, so the command returns at once.
        /// Otherwise the text is emptied only after the user confirms, and the property setter then
        /// saves and reloads robots data.
        /// </summary>
        public ICommand ClearRobotsLocalFileCommand => new DelegateCommand(_ =>
        {
            try
            {
                if (string.IsNullOrWhiteSpace(SettingRobotsLocalFile))
                {
                    return;
                }

                var resultMessageBox = CustomMessageBox.Show("Сейчас будут удалены все настройки локального robots.txt.\n\nПродолжить?", "Очистка локального robots.txt", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (resultMessageBox == MessageBoxResult.Yes)
                {
                    SettingRobotsLocalFile = string.Empty;
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        /// <summary>
        /// Only the saved RobotsUserAgent changes here. The IsEnable flags in RobotsUserAgents are
        /// recomputed from it on the next ReloadRobots.
        /// </summary>
        public ICommand OnOffRobotsUserAgentCommand => new DelegateCommandAsync(async (obj) =>
        {
            try
            {
                if (obj is SettingRobotsUserAgent option)
                {
                    _settingService.Settings.Scanner.RobotsUserAgent = option.UserAgent;
                    await _settingService.Save();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        #endregion

        #region Page Properties - ExternalDomain

        /// <summary>
        /// Text typed for a new external domain. AddListExternalDomainCommand reads it and empties
        /// it after a successful add.
        /// </summary>
        private string _domain;

        public string Domain
        {
            get => _domain;
            set
            {
                _domain = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting either mode, to true or to false, forces the other one off. At most one list is
        /// active, and both may be off. Both notifications are raised so the view refreshes both
        /// switches.
        /// </summary>
        public bool SettingUseWhiteListExternalDomains
        {
            get => _settingService.Settings.Scanner.UseWhiteListExternalDomains;
            set
            {
                _settingService.Settings.Scanner.UseWhiteListExternalDomains = value;
                _settingService.Settings.Scanner.UseBlackListExternalDomains = false;
                _settingService.Save().Wait();
                OnPropertyChanged();
                OnPropertyChanged(nameof(SettingUseBlackListExternalDomains));
            }
        }

        public bool SettingUseBlackListExternalDomains
        {
            get => _settingService.Settings.Scanner.UseBlackListExternalDomains;
            set
            {
                _settingService.Settings.Scanner.UseBlackListExternalDomains = value;
                _settingService.Settings.Scanner.UseWhiteListExternalDomains = false;
                _settingService.Save().Wait();
                OnPropertyChanged(nameof(SettingUseWhiteListExternalDomains));
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SettingScannerExternalDomainModel> SettingWhiteListExternalDomains { get; set; }

        public ObservableCollection<SettingScannerExternalDomainModel> SettingBlackListExternalDomains { get; set; }

        /// <summary>
        /// Flips IsEnable on the clicked item and saves synchronously. Arguments of any other type
        /// are ignored.
        /// </summary>
        public ICommand OnOffExternalDomainCommand => new DelegateCommand((obj) =>
        {
            try
            {
                if (obj is SettingScannerExternalDomainModel domain)
                {
                    domain.IsEnable = !domain.IsEnable;
                    _settingService.Save().Wait();
                }
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        /// <summary>
        /// Removes the item from both the observable list and the settings list, so the view and
        /// the saved settings stay in step, then saves.
        /// </summary>
        public ICommand DeleteExternalDomainFromWhiteListCommand => new DelegateCommandAsync(async (obj) =>
        {
            try
            {
                if (obj is SettingScannerExternalDomainModel domain)
                {
                    SettingWhiteListExternalDomains.Remove(domain);
                    _settingService.Settings.Scanner.WhiteListExternalDomains.Remove(domain);
                    await _settingService.Save();
                }
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        public ICommand DeleteExternalDomainFromBlackListCommand => new DelegateCommandAsync(async (obj) =>
        {
            try
            {
                if (obj is SettingScannerExternalDomainModel domain)
                {
                    SettingBlackListExternalDomains.Remove(domain);
                    _settingService.Settings.Scanner.BlackListExternalDomains.Remove(domain);
                    await _settingService.Save();
                }
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        /// <summary>
        /// Adds the host part of Domain to whichever list is active. Blank input is ignored. The
        /// following all throw, and the outer catch shows the message in a box: unparsable input,
        /// the scanned site's own domain, a host already in the active list, and neither list being
        /// active.
        /// </summary>
        public ICommand AddListExternalDomainCommand => new DelegateCommandAsync(async (_) =>
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Domain))
                {
                    return;
                }

                Uri url;
                try
                {
                    url = Domain.StartsWith("http") ? new Uri(Domain) : new Uri("http://" + Domain);
                }
                catch
                {
                    throw new Exception("Не корректно указан домен или адрес");
                }

                // Exact string comparison of the parsed host with Website.Domain.
                if (url.Host == _settingService.Settings.Website.Domain)
                {
                    throw new Exception("Нельза добавлять проверяемый домен");
                }

                if (SettingUseWhiteListExternalDomains)
                {
                    // The duplicate check only looks at the active list, so the same host may
                    // still appear in the other list.
                    if (SettingWhiteListExternalDomains.Any(x => x.Domain == url.Host))
                    {
                        throw new Exception($"Домен '{url.Host}' уже есть в белом списке");
                    }

                    var newItem = new SettingScannerExternalDomainModel { Domain = url.Host };

                    SettingWhiteListExternalDomains.Add(newItem);
                    _settingService.Settings.Scanner.WhiteListExternalDomains.Add(newItem);
                    await _settingService.Save();

                    Domain = string.Empty;
                }
                else if (SettingUseBlackListExternalDomains)
                {
                    if (SettingBlackListExternalDomains.Any(x => x.Domain == url.Host))
                    {
                        throw new Exception($"Домен '{url.Host}' уже есть в черном списке");
                    }

                    var newItem = new SettingScannerExternalDomainModel { Domain = url.Host };

                    SettingBlackListExternalDomains.Add(newItem);
                    _settingService.Settings.Scanner.BlackListExternalDomains.Add(newItem);
                    await _settingService.Save();

                    Domain = string.Empty;
                }
                else
                {
                    throw new Exception("Нужно выбрать один из списков для добавления домена");
                }
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message, "Опаньки...", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        });

        #endregion

        /// <summary>
        /// Assigned a CrawlerLog snapshot by RunAsync. The setter raises PropertyChanged on every
        /// assignment, which is what refreshes the log view.
        /// </summary>
        public List<CrawlerLogModel> ScanLog
        {
            get => _scanLog;
            private set
            {
                _scanLog = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// PageCount and PageCountExecuted also notify Progress, because Progress is computed from
        /// them and has no notification of its own.
        /// </summary>
        public int PageCount
        {
            get => _pageCount;
            private set
            {
                _pageCount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Progress));
            }
        }

        public int PageCountExecuted
        {
            get => _pageCountExecuted;
            private set
            {
                _pageCountExecuted = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Progress));
            }
        }

        public int PageCountInternal
        {
            get => _pageCountInternal;
            private set
            {
                _pageCountInternal = value;
                OnPropertyChanged();
            }
        }

        public int PageCountExternal
        {
            get => _pageCountExternal;
            private set
            {
                _pageCountExternal = value;
                OnPropertyChanged();
            }
        }

        public int PageCountRedirect
        {
            get => _pageCountRedirect;
            private set
            {
                _pageCountRedirect = value;
                OnPropertyChanged();
            }
        }

        public int PageCountFile
        {
            get => _pageCountFile;
            private set
            {
                _pageCountFile = value;
                OnPropertyChanged();
            }
        }

        public int PageCountError
        {
            get => _pageCountError;
            private set
            {
                _pageCountError = value;
                OnPropertyChanged();
            }
        }

        public int Progress
        {
            // Percentage of executed pages, rounded down. The decimal cast keeps the fraction
            // before scaling; for example, 37 executed of 120 gives 30.83, which floors to 30.
            // With PageCount 0 the result is 0, which avoids dividing by zero.
            get => PageCount > 0 ? (int)Math.Floor((decimal)PageCountExecuted / PageCount * 100) : default;
            set => _progress = value;
        }

        /// <summary>
        /// Both background loops in RunAsync poll this, so it stays true from ScannerRunning until
        /// ScannerStopped near the end of RunAsync.
        /// </summary>
        public bool IsRunning => AppState.ScannerState > ScannerStateStatus.Stopped;

        /// <summary>
        /// Set at the start of RunAsync; the counter loop subtracts it from the current time on
        /// every tick.
        /// </summary>
        private DateTime StartTime { get; set; }

        public string Timer
        {
            get => _timer;
            private set
            {
                _timer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only moves AppState to the stopping state and writes log entry 501. It does not wait for
        /// the crawl or the loops to finish.
        /// </summary>
        public ICommand StopCommand => new DelegateCommand(_ =>
        {
            AppState.ScannerStopping();
            CrawlerLog.Set(501, "Инициирована остановка сканирования, дождитесь корректного завершения!", CrawlerLogType.Error);
        });

        /// <summary>
        /// If a scan has already finished since start-up, asks for confirmation first; any answer
        /// other than Yes cancels. Otherwise the scan starts straight away.
        /// </summary>
        public ICommand RunCommand => new DelegateCommandAsync(async _ =>
        {
            if (AppState.IsHasBeenRunScanner)
            {
                var result = CustomMessageBox.Show("Только что было завершено сканирование сайта\n\nВы действительно хотите повторить?", "Прошу прощения...", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            await RunAsync();
        });

        /// <summary>
        /// Runs one full scan, and the order of its steps matters. The site is probed before the
        /// database is cleared. The counter loop starts before the clear, so the timer runs during
        /// it. The save loop starts before the crawl, so pages are written as they arrive. AppState
        /// is set to stopped only after redirects, alert checks and saving, so both loops keep
        /// running until then.
        /// </summary>
        private async Task RunAsync()
        {
            // The state change makes IsRunning true before either background loop begins polling
            // it. The explicit notification updates the bound view state.
            CrawlerLog.Clear();
            StartTime = DateTime.Now;
            AppState.ScannerRunning();
            
            OnPropertyChanged(nameof(IsRunning));

            using var httpClient = _httpClientFactory.CreateClient("HttpClient-2");

            var settingScanner = _settingService.Settings.Scanner;

            // If SettingUserAgent is not a key of UserAgentList, or its value is blank, the
            // setting itself, trimmed, is used as the raw header text.
            if (!settingScanner.UserAgentList.TryGetValue(settingScanner.UserAgent, out var userAgent) || string.IsNullOrWhiteSpace(userAgent))
            {
                userAgent = _settingService.Settings.Scanner.UserAgent.Trim();
            }

            // TryParseAdd returns false for text that is not a valid User-Agent header. The user
            // can then switch to the first listed agent, which is also saved through
            // SettingUserAgent, or cancel. Cancelling returns the state to stopped before anything
            // has been cleared.
            if (!httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(userAgent))
            {
                var result = await CustomMessageBox.ShowAsync("Установлен некорректный UserAgent\n\nИсправить?", "Опаньки!", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.OK)
                {
                    var firstUserAgent = settingScanner.UserAgentList.First();
                    httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(firstUserAgent.Value);
                    SettingUserAgent = firstUserAgent.Key;
                }
                else
                {
                    AppState.ScannerStopped();
                    OnPropertyChanged(nameof(IsRunning));
                    return;
                }
            }

            httpClient.Timeout = TimeSpan.FromMilliseconds(_settingService.Settings.Scanner.Timeout);

            // One attempt at the site's start URL. A null response or any non-success status stops
            // the run here, before the database is touched.
            var response = await httpClient.GetByAttemptAsync(_settingService.Settings.Website.Url, 1);
            if (response is not { IsSuccessStatusCode: true })
            {
                CrawlerLog.Set(0, "Опаньки... Сайт недоступен!", CrawlerLogType.Error);
                ScanLog = CrawlerLog.GetLogList();
                AppState.ScannerStopped();
                OnPropertyChanged(nameof(IsRunning));
                return;
            }

            response.Dispose();

            CrawlerLog.Set(0, "Начат процесс сканирования...");

            // Resets the visible counters for the new run. PageCountExecuted is not reset here;
            // the first counter tick overwrites it.
            PageCount = 0;
            PageCountInternal = 0;
            PageCountExternal = 0;
            PageCountRedirect = 0;
            PageCountError = 0;
            PageCountFile = 0;

            // Locals written by the crawl callback and read by the counter loop. Because only the
            // loop copies them into the bound properties, the callback itself raises no change
            // notifications.
            var pCount = 0;
            var pCountExecuted = 0;
            var pCountInternal = 0;
            var pCountExternal = 0;
            var pCountRedirect = 0;
            var pCountFile = 0;
            var pCountError = 0;

            // Every 100 ms this loop refreshes the timer, copies the locals into the bound
            // properties and sets log entry 500 to the progress. The entry is a warning below 100%
            // and info at 100%. Because IsRunning stays true until late in RunAsync, the loop
            // keeps ticking through redirect building, alert checks and saving.
            Task counter = Task.Run(async () =>
            {
                while (IsRunning)
                {
                    await Task.Delay(100);

                    var timeSpan = DateTime.Now - StartTime;

                    // Uses the Hours component, which wraps at 24. For example, a run of 25 hours
                    // 3 minutes shows as 01:03:00.
                    Timer = $"{timeSpan.Hours:00}:{timeSpan.Minutes:00}:{timeSpan.Seconds:00}";

                    PageCount = pCount;
                    PageCountExecuted = pCountExecuted;
                    PageCountInternal = pCountInternal;
                    PageCountExternal = pCountExternal;
                    PageCountRedirect = pCountRedirect;
                    PageCountFile = pCountFile;
                    PageCountError = pCountError;

                    CrawlerLog.Set(500, $"Сканирование сайта... {Progress}%", Progress == 100 ? CrawlerLogType.Info : CrawlerLogType.Warning);
                    ScanLog = CrawlerLog.GetLogList();
                }

                // After the loop, executed is set to the last total. The final progress entry
                // therefore reads 100% whenever the crawl counted any page, and 0% when it counted
                // none.
                PageCountExecuted = pCount;
                CrawlerLog.Set(500, $"Сканирование сайта... {Progress}%", Progress == 100 ? CrawlerLogType.Info : CrawlerLogType.Warning);
            });

            // The project database is cleared before the crawl begins, so the stored results
            // always reflect only the current run. If it cannot be cleared, the run ends here.
            try
            {
                await _dataService.ClearDatabaseAsync(_settingService.Settings.Id);
            }
            catch (Exception ex)
            {
                CrawlerLog.Set(0, ex.Message, CrawlerLogType.Error);
                ScanLog = CrawlerLog.GetLogList();
                AppState.ScannerStopped();
                OnPropertyChanged(nameof(IsRunning));
                return;
            }

            // Carries the settings into the crawl. Afterwards the same object holds the pages, URL
            // storage and redirect data that the later save steps read.
            var webScanner = new WebScannerModel
            {
                Settings = _settingService.Settings
            };

            // Filled by the crawl callback and drained by the save loop, which runs on a
            // thread-pool task. The concurrent queue lets both sides use it without locks.
            var pagesForSaveContent = new ConcurrentQueue<WebScannerPageModel>();

            // Once a second, takes up to 100 pages from the queue and writes them in one
            // transaction. The loop continues after the scan stops, until the queue is empty.
            var saveContent = Task.Run(async () =>
            {
                try
                {
                    var id = _settingService.Settings.Id.ToString();

                    while (IsRunning || pagesForSaveContent.Any())
                    {
                        await Task.Delay(1000);

                        var count = 0;

                        var pageList = new List<Page>();
                        var contentList = new List<Content>();
                        var contentSelectiveInformationList = new List<ContentSelective>();
                        var urlInPageList = new List<UrlInPage>();
                        var robotsList = new List<Robot>();

                        while (count < 100 && pagesForSaveContent.TryDequeue(out var item))
                        {
                            // A page whose canonical link is known but not yet resolved to a page
                            // or an error is put back at the tail. It is retried later, so its
                            // ContentSelective row can carry the target page id. Requeued pages do
                            // not count toward the 100-page batch limit.
                            var canonical = item.Content?.Canonical;
                            if (canonical is {Page: null, Error: null})
                            {
                                pagesForSaveContent.Enqueue(item);
                                await Task.Delay(100);
                                continue;
                            }

                            // Raw HTML is stored lower-cased. Afterwards the HtmlRaw property on
                            // the in-memory page object is set to null.
                            if (item.Content?.HtmlRaw != null)
                            {
                                contentList.Add(new Content
                                {
                                    PageId = item.Id,
                                    HtmlRaw = item.Content.HtmlRaw.ToLower()
                                });

                                // The selective fields (title, description, H1, lower-cased text
                                // and canonical data) are stored only when the content type is
                                // exactly the string text/html.
                                if (item.ContentType == "text/html")
                                {
                                    contentSelectiveInformationList.Add(new ContentSelective
                                    {
                                        PageId = item.Id,
                                        Title = item.Content.Title,
                                        Description = item.Content.Description,
                                        H1 = item.Content.H1,
                                        Text = item.Content.Text?.ToLower(),
                                        CanonicalUrl = item.Content.Canonical?.Url,
                                        CanonicalTargetPageId = item.Content.Canonical?.Page?.Id
                                    });
                                }

                                item.Content.HtmlRaw = null;
                            }

                            // A non-null rules map means robots.txt rules forbid the page. Each
                            // agent/rule pair becomes a Robot row, and the same null test sets
                            // IsFileRobotsProhibitsIndexing on the Page row below.
                            if (item.RobotsRulesProhibitsIndexing != null)
                            {
                                robotsList.AddRange(item.RobotsRulesProhibitsIndexing
                                    .Select(x => new Robot
                                    {
                                        PageId = item.Id,
                                        Agent = x.Key,
                                        Rule = x.Value
                                    }));
                            }

                            pageList.Add(new Page
                            {
                                Id = item.Id,
                                Url = item.UrlNormalized,
                                ContentType = item.ContentType,
                                ContentLength = item.ContentLength,
                                LastModified = item.LastModified,
                                IsInternal = item.IsInternal,
                                IsMetaTagProhibitsIndexing = item.IsMetaTagProhibitsIndexing,
                                IsXRobotsTagProhibitsIndexing = item.IsXRobotsTagProhibitsIndexing,
                                IsFileRobotsProhibitsIndexing = item.RobotsRulesProhibitsIndexing != null,
                                StatusCode = item.StatusCode,
                                ResponseTime = item.ResponseTime,
                                DownloadTime = item.DownloadTime,
                                Attempts = item.Attempts,
                                Error = item.Error
                            });

                            // Links found on the page are stored as page id to URL id pairs. The
                            // Url rows those ids point to are written after the crawl from
                            // UrlStorage.
                            if (item.Content?.OriginalUrlListInPage != null)
                            {
                                urlInPageList.AddRange(item.Content.OriginalUrlListInPage.Keys
                                    .Select(x => new UrlInPage
                                    {
                                        PageId = item.Id,
                                        UrlId = x
                                    }));
                            }

                            count++;
                        }

                        // The whole batch, including an empty one, is written inside one
                        // transaction. On any error the batch is rolled back and its pages are not
                        // put back in the queue.
                        await _dataService.ProjectDbContextFactory(id, async (db) =>
                        {
                            IDbContextTransaction tran = await db.Database.CustomBeginTransactionAsync();

                            try
                            {
                                await db.Pages.AddRangeAsync(pageList);
                                await db.Contents.AddRangeAsync(contentList);
                                await db.ContentSelective.AddRangeAsync(contentSelectiveInformationList);
                                await db.Robots.AddRangeAsync(robotsList);
                                await db.UrlsInPage.AddRangeAsync(urlInPageList);
                                await db.SaveChangesAsync();
                                await tran.CommitAsync();
                            }
                            catch
                            {
                                await tran.RollbackAsync();
                            }
                            finally
                            {
                                await tran.DisposeAsync();
                            }
                        });
                    }
                }
                catch
                {
                }
            });

            // Runs the crawl. For each finished page the callback records the latest totals in the
            // locals and queues the page for saving.
            await _projectService.RunScanner(httpClient, webScanner, (page, pageCount, pageCountExecuted, pageCountInternal, pageCountExternal, pageCountRedirect, pageCountFile, pageCountError) =>
            {
                pCount = pageCount;
                pCountExecuted = pageCountExecuted;
                pCountInternal = pageCountInternal;
                pCountExternal = pageCountExternal;
                pCountRedirect = pageCountRedirect;
                pCountFile = pageCountFile;
                pCountError = pageCountError;

                pagesForSaveContent.Enqueue(page);
            });

            // Log entry 505 shows the redirect step in progress until the tree built below is
            // stored on webScanner.
            CrawlerLog.Set(505, "Обработка редиректов...", CrawlerLogType.Warning);

            // redirect processing
            webScanner.TreeRedirects = await Task.Run(() => TreeRedirectBuilder.BuildTreeRedirects(webScanner, _settingService.Settings));

            CrawlerLog.Set(505, "Обработка редиректов... готово!", CrawlerLogType.Info);

            try
            {
                // Alert checks run in three stages, with log entries 510, 511 and 512. Each start
                // callback marks the previous stage done, and each progress callback rewrites its
                // stage's entry. Any exception is logged as a single error entry, and the save
                // steps below still run.
                await _alertService.CheckProject(
                    webScanner,
                    startStage1: () => CrawlerLog.Set(510, "Проверка на ошибки (этап 1/3)...", CrawlerLogType.Warning),
                    progressStage1: (c, i, p) => CrawlerLog.Set(510, $"Проверка на ошибки (этап 1/3)... {c}/{i} {p}%", CrawlerLogType.Warning),
                    startStage2: () => {
                        CrawlerLog.Set(510, "Проверка на ошибки (этап 1/3)... готово!", CrawlerLogType.Info);
                        CrawlerLog.Set(511, "Проверка на ошибки (этап 2/3)...", CrawlerLogType.Warning);
                    },
                    progressStage2: (c, i, p) => CrawlerLog.Set(511, $"Проверка на ошибки (этап 2/3)... {c}/{i} {p}%", CrawlerLogType.Warning),
                    startStage3: () => {
                        CrawlerLog.Set(511, "Проверка на ошибки (этап 2/3)... готово!", CrawlerLogType.Info);
                        CrawlerLog.Set(512, "Проверка на ошибки (этап 3/3)...", CrawlerLogType.Warning);
                    },
                    progressStage3: (c, i, p) => CrawlerLog.Set(512, $"Проверка на ошибки (этап 3/3)... {c}/{i} {p}%", CrawlerLogType.Warning),
                    httpClient: httpClient);

                CrawlerLog.Set(512, "Проверка на ошибки (этап 3/3)... готово!", CrawlerLogType.Info);
            }
            catch
            {
                CrawlerLog.Set(510, "Проверка на ошибки... ошибка!", CrawlerLogType.Error);
            }

            CrawlerLog.Set(520, "Сохранение данных...", CrawlerLogType.Warning);

            // The four save tasks below start together. Each opens its own context through
            // ProjectDbContextFactory with its own transaction, and rolls back on error.
            Task savePageComparisons = Task.Run(async () =>
            {
                await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async (db) =>
                {
                    IDbContextTransaction tran = await db.Database.CustomBeginTransactionAsync();
                    
                    try
                    {
                        // Only pages with a non-empty comparison map contribute rows. Each entry
                        // becomes a row from the page to the target page id with its match
                        // percentage. When Pages is null the write and the commit are skipped.
                        var pageComparisons = webScanner.Pages?.Where(x => !x.PageComparisons.IsEmpty)
                            .SelectMany(sm => sm.PageComparisons.Select(s => new PageComparison
                            {
                                PageId = sm.Id,
                                TargetPageId = s.Key,
                                MatchPercentage = s.Value
                            }));

                        if (pageComparisons != null)
                        {
                            await db.PageComparisons.AddRangeAsync(pageComparisons);
                            await db.SaveChangesAsync();
                            await tran.CommitAsync();
                        }
                    }
                    catch
                    {
                        await tran.RollbackAsync();
                    }
                    finally
                    {
                        await tran.DisposeAsync();
                    }
                });
            });

            Task saveRedirects = Task.Run(async () =>
            {
                await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async (db) =>
                {
                    IDbContextTransaction tran = await db.Database.CustomBeginTransactionAsync();
                    
                    try
                    {
                        // A null redirect dictionary skips the write and the commit. Otherwise
                        // each redirect's path, location, status and response time becomes a row.
                        if (webScanner.RedirectDictionary != null)
                        {
                            await db.Redirects.AddRangeAsync(webScanner.RedirectDictionary.Values
                                .Select(x => new Redirect
                                {
                                    Path = x.Path,
                                    Location = x.Location,
                                    StatusCode = x.StatusCode,
                                    ResponseTime = x.ResponseTime
                                }));

                            await db.SaveChangesAsync();
                            await tran.CommitAsync();
                        }
                    }
                    catch
                    {
                        await tran.RollbackAsync();
                    }
                    finally
                    {
                        await tran.DisposeAsync();
                    }
                });
            });

            Task saveUrl = Task.Run(async () =>
            {
                await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async (db) =>
                {
                     IDbContextTransaction tran = await db.Database.CustomBeginTransactionAsync();
                     
                    try
                    {
                        // Every stored URL is written with its own id, so the UrlInPage and
                        // UrlOriginal rows can refer to it by that id.
                        await db.Urls.AddRangeAsync(webScanner.UrlStorage.Values
                            .Select(x => new Url
                            {
                                Id = x.Id,
                                Path = x.Original,
                                IsNoFollow = x.IsNoFollow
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
                        await tran.DisposeAsync();
                    }
                });
            });

            Task saveOriginalUrl = Task.Run(async () =>
            {
                await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async (db) =>
                {
                    IDbContextTransaction tran = await db.Database.CustomBeginTransactionAsync();
                    
                    try
                    {
                        // Pairs each page with the URL ids from its UrlOriginals keys. When Pages
                        // is null the write is skipped.
                        var urlOriginals = webScanner.Pages?.SelectMany(sm => sm.UrlOriginals.Keys.Select(s => new UrlOriginal
                        {
                            PageId = sm.Id,
                            UrlId = s
                        }));

                        if (urlOriginals != null)
                        {
                            await db.UrlsOriginal.AddRangeAsync(urlOriginals);
                            await db.SaveChangesAsync();
                            await tran.CommitAsync();
                        }
                    }
                    catch
                    {
                        await tran.RollbackAsync();
                    }
                    finally
                    {
                        await tran.DisposeAsync();
                    }
                });
            });

            await _dataService.ProjectDbContextFactory(_settingService.Settings.Id, async (db) =>
            {
                IDbContextTransaction tran = await db.Database.CustomBeginTransactionAsync();

                try
                {
                    var urlOriginals = webScanner.Pages?.SelectMany(sm => sm.UrlOriginals.Keys.Select(s => new UrlOriginal
                    {
                        PageId = sm.Id,
                        UrlId = s
                    }));

                    if (urlOriginals != null)
                    {
                        await db.UrlsOriginal.AddRangeAsync(urlOriginals);
                        await db.SaveChangesAsync();
                        await tran.CommitAsync();
                    }
                }
                catch
                {
                    await tran.RollbackAsync();
                }
                finally
                {
                    await tran.DisposeAsync();
                }
            });

            // Setting the stopped state makes IsRunning false. That lets the counter loop exit and
            // the save loop finish once its queue is empty. Only then are all the tasks awaited
            // together.
            AppState.ScannerStopped();
            AppState.IsHasBeenRunScanner = true;
            
            await Task.WhenAll(saveContent, savePageComparisons, saveUrl, saveOriginalUrl, saveRedirects, counter);

            CrawlerLog.Set(520, "Сохранение данных... готово!", CrawlerLogType.Info);
            OnPropertyChanged(nameof(IsRunning));

            // The closing messages are added only when no log entry has id 990.
            if (CrawlerLog.GetLogList().All(x => x.Id != 990))
            {
                CrawlerLog.Set(1000, "");
                CrawlerLog.Set(1001, "Все готово!");
                CrawlerLog.Set(1002, "");
                CrawlerLog.Set(1003, "Я справился, я молодец, можно закрывать окно и смотреть, что я для вас подготовил :)");
            }

            // Takes the final snapshot so the view shows the completion entries. A desktop
            // notification is then shown.
            ScanLog = CrawlerLog.GetLogList();

            NotificationTool.ShowNotification("Сканирование сайта успешно завершено", "Ура!");
        }
    }
}
