/*
 * Checks the product license against remote license servers and keeps it in the application
 * database. CheckLicense takes a key and code from the caller or from the single stored license
 * row, and validates their format. It then adds a hardware-derived device code and the app
 * version, and tries up to five rounds of requests, each racing four server addresses. A
 * successful answer counts only when its token equals a SHA-512 hash of the device code and the
 * current UTC date, tying it to this machine and day. The key in use is exposed through
 * LicenseKey, which FeedbackService attaches to its reports.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.EntityFrameworkCore;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.RegularExpressions;
using WC.Data;
using WC.Data.Entities;
using WC.Utils;
using WebCrawler.Dialogs;
using WebCrawler.Models;

namespace WebCrawler.Services
{
    public partial class LicenseService
    {
        /// <summary>
        /// Gives access to the shared ApplicationDbContext, where the license row lives.
        /// </summary>
        private readonly DataService _dataService;

        private readonly SettingService _settingService;

        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Set from each request CheckLicense sends, and reset to 0 when the check throws.
        /// </summary>
        public long LicenseKey { get; private set; }

        public LicenseService(SettingService settingService, IHttpClientFactory httpClientFactory, DataService dataService)
        {
            _settingService = settingService;
            _httpClientFactory = httpClientFactory;
            _dataService = dataService;
        }
        
        /// <summary>
        /// Runs as async void. It retries showing the dialog in the RootDialog host once a second
        /// for as long as the call throws, and stops once a dialog has been shown and closed.
        /// </summary>
        public async void OpenLicenseDialog()
        {
            LicenseDialog licenseDialog = new LicenseDialog();
            bool isFinish = false;
            while (!isFinish)
            {
                try
                {
                    object resultDialog = await DialogHost.Show(licenseDialog, "RootDialog", null, null, null);
                    isFinish = true;
                }
                catch
                {
                    await Task.Delay(1000);
                }
            }
        }

        public async Task<AppLicense?> GetLicenseFromDatabase()
        {
            // Only the first row is read, so the table serves as a single-row store.
            var license = await _dataService.ApplicationDbContext.License.FirstOrDefaultAsync();
            return license;
        }

        public async Task SetLicenseToDatabase(AppLicense license)
        {
            // Inserts the license when none exists, or else overwrites key and code on the
            // existing row. Both cases are saved by the one SaveChangesAsync below.
            var existlicense = await GetLicenseFromDatabase();
            if (existlicense is null)
            {
                await _dataService.ApplicationDbContext.License.AddAsync(license);
            }
            else
            {
                existlicense.Key = license.Key;
                existlicense.Code = license.Code;
            }
            await _dataService.ApplicationDbContext.SaveChangesAsync();
        }

        public async Task<LicenseResponseModel> CheckLicense(LicenseRequestModel request = null!)
        {
            try
            {
                // With no request, the stored license is loaded and its format checked. A missing
                // or malformed license throws into the catch, which yields an empty response.
                if (request is null)
                {
                    var license = await GetLicenseFromDatabase() ?? throw new Exception("License not found");

                    if (!ValidateLicenseKeyCode(license.Key, license.Code, out var key, out var code))
                    {
                        throw new Exception("Invalid license key or code");
                    }

                    request ??= new LicenseRequestModel();
                    request.Key = key;
                    request.Code = code;
                }

                request.DeviceCode = await GetDeviceCode();
                request.Version = await Task.Run(() =>
                {
                    return request.Version = Assembly.GetExecutingAssembly().GetName().Version?.ToString(2).Replace(',', '.') ?? string.Empty;
                });

                LicenseKey = request.Key;

                LicenseResponseModel response = null!;
                // Makes up to five attempts one second apart. SendRequest returns null when no
                // server answered with 200 OK.
                for (int i = 0; i < 5; i++)
                {
                    response = await SendRequest(request);
                    if (response is not null)
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }

                if (response != null)
                {
                    // Any status other than success goes back to the caller without the token
                    // check.
                    if (response.Status != LicenseResponseStatus.Success)
                    {
                        return response;
                    }

                    var token = response.Token;
                    var deviceCode = await GetDeviceCode();
                    // The expected token is the SHA-512 hash of the device code, today's UTC date
                    // as yyyy-MM-dd and a fixed suffix, so it changes at UTC midnight.
                    var tokenGenerator = Hash.Sha512($"{deviceCode}{DateTime.UtcNow:yyyy-MM-dd}YOUR_LICENSE_TOKEN_SALT");
                    if (token == tokenGenerator)
                    {
                        return response;
                    }
                }
            }
            catch
            {
                LicenseKey = 0;
            }
            // Reached on an exception, exhausted retries or a token mismatch, and a default
            // response is returned in each case.
            return new LicenseResponseModel();
        }

        private async Task<LicenseResponseModel> SendRequest(LicenseRequestModel request)
        {
            try
            {
                using (var client = _httpClientFactory.CreateClient("HttpClientSystem"))
                {
                    // Each request times out after 30 seconds, and all of them are cancelled after
                    // 60 seconds through the shared token.
                    client.Timeout = TimeSpan.FromSeconds(30);
                    CancellationTokenSource cts = new CancellationTokenSource();
                    cts.CancelAfter(TimeSpan.FromSeconds(60));

                    // The same request is posted to four addresses at once, each with its own
                    // JsonContent body.
                    List<Task<HttpResponseMessage>> activeTasks =
                       new[] {
                            "https://license.vendor.example",
                            "https://license001.vendor.example",
                            "https://license002.vendor.example",
                            "https://license003.vendor.example",
                       }.
                       Select(url => client.PostAsync(url, JsonContent.Create(request), cts.Token)).ToList();

                    while (activeTasks.Count > 0)
                    {
                        // Takes whichever request finishes first. A faulted, cancelled or non-200
                        // result is dropped, and the loop waits on the rest.
                        var completedTask = await Task.WhenAny(activeTasks);
                        try
                        {
                            var response = await completedTask;
                            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                var license = await response.Content.ReadFromJsonAsync<LicenseResponseModel>(cts.Token) ?? throw new Exception();
                                // Cancels the requests still running before returning the first
                                // good answer.
                                await cts.CancelAsync();

                                return license;
                            }
                            activeTasks.Remove(completedTask);
                        }
                        catch
                        {
                            activeTasks.Remove(completedTask);
                        }
                    }
                }
            }
            catch { return null!; }

            return null!;
        }

        /// <summary>
        /// кодируем серийный номер процессора и материнской платы
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetDeviceCode()
        {
            // Runs the two WMI queries in parallel on a worker thread, then hashes the board
            // serial and processor id joined by a hyphen. The same values therefore always give
            // the same code.
            return await Task.Run(() =>
            {
                string baseBoardSerialNumber = null!;
                string processorProcessorId = null!;

                Parallel.Invoke(
                    () => baseBoardSerialNumber = GetHardwareInfo("Win32_BaseBoard", "SerialNumber").ToString(),
                    () => processorProcessorId = GetHardwareInfo("Win32_Processor", "ProcessorId").ToString()
                    );
                return Hash.Sha512(baseBoardSerialNumber + "-" + processorProcessorId);
            });
        }

        private object GetHardwareInfo(string from, string field)
        {
            // Returns the first property value of the first object found. With no match it returns
            // a plain object, whose ToString gives System.Object.
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT " + field + " FROM " + from))
            {
                using var collection = searcher.Get();
                foreach (var item in collection)
                {
                    foreach (var item1 in item.Properties)
                    {
                        return item1.Value;
                    }
                }
                return new object();
            }
        }

        /// <summary>
        /// A string key must parse as a long of at least 1000000, so 999999 fails and 1000000
        /// passes, while a long key is taken as is. The code must be eight groups of four uppercase
        /// letters or digits joined by hyphens, 39 characters in all. Any failure returns false
        /// with resultKey 0 and resultCode empty.
        /// </summary>
        public bool ValidateLicenseKeyCode(object key, object code, out long resultKey, out string resultCode)
        {
            resultKey = 0;
            resultCode = string.Empty;

            try
            {
                // for key | long and string
                if (key is string _key && long.TryParse(_key, out long licenseKey))
                {
                    if (licenseKey < 1000000)
                    {
                        throw new Exception("Invalid Key");
                    }
                    resultKey = licenseKey;
                }
                else if (key is long _key1)
                {
                    resultKey = _key1;
                }
                else
                {
                    throw new Exception("Invalid Key");
                }


                // for code | string
                if (code is string _code && RegexCode().IsMatch(_code))
                {
                    resultCode = _code;
                }
                else
                {
                    throw new Exception("Invalid Code");
                }
                return true;
            }
            catch (Exception)
            {
                resultKey = 0;
            }
            return false;
        }

        [GeneratedRegex(@"^[A-Z0-9]{4}(-[A-Z0-9]{4}){7}$")]
        private static partial Regex RegexCode();
    }
}
