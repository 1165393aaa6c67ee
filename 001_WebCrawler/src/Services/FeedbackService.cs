/*
 * Posts two kinds of reports to a remote feedback API over the named HttpClient
 * "HttpClientSystem": a notice that a project was added, and an error report sent after the user
 * agrees in a message box. Both carry the license key held by LicenseService and the site URL from
 * the current settings. The methods are async void and swallow every exception, so callers fire
 * them and never learn whether a post succeeded.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Windows;
using WebCrawler.Models;
using WebCrawler.Tools;

namespace WebCrawler.Services
{
    /// <summary>
    /// обратная связь
    /// </summary>
    public class FeedbackService
    {
        private readonly SettingService _settingService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly LicenseService _licenseService;

        public FeedbackService(SettingService settingService, IHttpClientFactory httpClientFactory, LicenseService licenseService)
        {
            _settingService = settingService;
            _httpClientFactory = httpClientFactory;
            _licenseService = licenseService;
        }

        // Отправка о новом проекте
        public async void SendAddNewProject()
        {
            try
            {
                var postData = new FeedbackAddNewProjectRequestModel()
                {
                    Key = _licenseService.LicenseKey,
                    ProjectName = _settingService.Settings.Website.Url,
                };
                using (var client = _httpClientFactory.CreateClient("HttpClientSystem"))
                {
                    // The response is disposed unread, and its status code is not checked.
                    using var response = await client.PostAsJsonAsync("https://api.vendor.example/Feedback/AddNewProject", postData);
                }
            }
            catch (Exception)
            {
            }
        }

        public async void SendExceptionForDeveloper(string[] path, string text, Exception exception = null!)
        {
            try
            {
                // The caller's text is followed by blank lines and a question asking whether to
                // send an error report to the developer.
                StringBuilder sb = new StringBuilder(text);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append("Вы хотите сообщить об ошибке разработчику?");
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append("Отправить отчет об ошибке для ее исправления.");

                // Nothing is sent unless the user answers Yes.
                if (await CustomMessageBox.ShowAsync(sb.ToString(), "Опаньки...", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    // Path segments are joined with " > ", so Main and Scan become Main > Scan.
                    // Message is that of the innermost exception, or empty when no exception was
                    // passed.
                    var postData = new FeedbackExceptionRequestModel()
                    {
                        Key = _licenseService.LicenseKey,
                        ProjectName = _settingService.Settings.Website.Url,
                        Path = string.Join(" > ", path),
                        Message = GetInnermostException(exception)?.Message ?? string.Empty,
                    };
                    using (var client = _httpClientFactory.CreateClient("HttpClientSystem"))
                    {
                        using var response = await client.PostAsJsonAsync("https://api.vendor.example/Feedback/ForDeveloper", postData);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Follows InnerException links to the last one, so a wrapper around an IOException returns
        /// the IOException. A null input gives null.
        /// </summary>
        private Exception GetInnermostException(Exception exception)
        {
            if (exception == null)
            {
                return null!;
            }

            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }

            return exception;
        }
    }
}
