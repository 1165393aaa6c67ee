/*
 * Runs the license dialog shown in the "RootDialog" host. On construction it checks connectivity,
 * loads any stored key and code, validates their format through LicenseService, waits, then asks
 * the service to check the license and maps the result to a DialogType. The view binds to
 * ShowDialog to pick which panel to show, and to LicenseKey and LicenseCode for the entry form.
 * SetLicenseCommand follows the same path for values the user types in, but saves them to the
 * database before checking.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using WC.Utils;
using WebCrawler.Helpers;
using WebCrawler.Models;
using WebCrawler.Services;

namespace WebCrawler.ViewModels
{
    public class LicenseViewModel : ObservableObject
    {
        private readonly LicenseService _licenseService;

        public LicenseViewModel(LicenseService licenseService)
        {
            _licenseService = licenseService;
            // Started without awaiting, so the constructor returns before the check finishes; the
            // view sees each result through ShowDialog change notifications.
            FirstCheckLicense();
        }

        /// <summary>
        /// Startup sequence; each branch ends by either setting ShowDialog or closing the dialog
        /// host.
        /// </summary>
        private async Task FirstCheckLicense()
        {
            if (!MiniTools.CheckInternet())
            {
                ShowDialog = DialogType.ErrorInternet;
                return;
            }

            var licenseEntity = await _licenseService.GetLicenseFromDatabase();
            // With no stored license, the fields are cleared and the entry form is shown instead
            // of contacting the server.
            if (licenseEntity == null)
            {
                LicenseKey = string.Empty;
                LicenseCode = string.Empty;
                ShowDialog = DialogType.Form;
                return;
            }

            // ValidateLicenseKeyCode also outputs the key and code values that are sent to the
            // server; if it fails, the network call is skipped.
            if (!_licenseService.ValidateLicenseKeyCode(licenseEntity.Key!, licenseEntity.Code!, out var key, out var code))
            {
                ShowDialog = DialogType.ErrorKeyOrNumber;
                return;
            }

            ShowDialog = DialogType.Loading;

            //3 saniye bekletiyoruz ki içerde sunucuya istek yaparken serverda spam gibi görünüp engellenmesin.(300 Hz kısıtlaması)
            await Task.Delay(3000);
            var response = await _licenseService.CheckLicense(new LicenseRequestModel
            {
                Key = key,
                Code = code
            });

            // Only Success closes the dialog. An expired license maps to SuccessBase rather than
            // to an error panel.
            switch (response.Status)
            {
                case LicenseResponseStatus.Success:
                    DialogHost.Close("RootDialog");
                    break;
                case LicenseResponseStatus.InvalidLicenseKey:
                    ShowDialog = DialogType.ErrorKeyOrNumber;
                    break;
                case LicenseResponseStatus.LicenseAttachedAnotherDevice:
                    ShowDialog = DialogType.LicenseAttachedAnotherDevice;
                    break;
                case LicenseResponseStatus.LicenseExpired:
                    ShowDialog = DialogType.SuccessBase;
                    break;
                default:
                    ShowDialog = DialogType.UnknownError;
                    break;
            }
        }

        /// <summary>
        /// Panels the view switches between. SuccessBase and SuccessPremium separate an expired
        /// license from an active one after entry.
        /// </summary>
        public enum DialogType
        {
            Loading,
            Form,
            SuccessBase,
            SuccessPremium,
            ErrorKeyOrNumber,
            ErrorInternet,
            UnknownError,
            LicenseAttachedAnotherDevice
        }

        /// <summary>
        /// Starts as Loading, the enum's first value, until the startup check assigns a state.
        /// </summary>
        private DialogType _showDialog;

        public DialogType ShowDialog
        {
            get { return _showDialog; }
            set
            {
                _showDialog = value;
                OnPropertyChanged();
            }
        }

        private string _licenseKey = string.Empty;

        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
                OnPropertyChanged();
            }
        }

        private string _licenseCode = string.Empty;

        public string LicenseCode
        {
            get { return _licenseCode; }
            set
            {
                _licenseCode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Switches back to the entry form from whichever panel is showing.
        /// </summary>
        public ICommand OpenFormCommand => new DelegateCommand(_ => ShowDialog = DialogType.Form);

        /// <summary>
        /// Enabled only when both fields contain non-whitespace text; the body runs on a
        /// thread-pool thread via Task.Run.
        /// </summary>
        public ICommand SetLicenseCommand => new DelegateCommandAsync(async _ =>
        {
            await Task.Run(async () =>
            {
                ShowDialog = DialogType.Loading;

                if (!MiniTools.CheckInternet())
                {
                    ShowDialog = DialogType.ErrorInternet;
                    return;
                }

                if (!_licenseService.ValidateLicenseKeyCode(LicenseKey, LicenseCode, out var key, out var code))
                {
                    ShowDialog = DialogType.ErrorKeyOrNumber;
                    return;
                }

                // The license is stored before the server check, so it stays saved whatever status
                // the check returns.
                await _licenseService.SetLicenseToDatabase(new()
                {
                    Key = key,
                    Code = code
                });

                // Lisansı veri tabanına kaydettikten 3 saniye bekletiyoruz ki içerde sunucuya istek yaparken serverda spam gibi görünüp engellenmesin.(300 Hz kısıtlaması)
                await Task.Delay(3000);
                var response = await _licenseService.CheckLicense(new LicenseRequestModel
                {
                    Key = key,
                    Code = code
                });

                // Unlike startup, Success shows SuccessPremium instead of closing the dialog, and
                // InvalidLicenseKey falls to the default case, showing UnknownError.
                switch (response.Status)
                {
                    case LicenseResponseStatus.Success:
                        ShowDialog = DialogType.SuccessPremium;
                        break;
                    case LicenseResponseStatus.LicenseExpired:
                        ShowDialog = DialogType.SuccessBase;
                        break;
                    case LicenseResponseStatus.LicenseAttachedAnotherDevice:
                        ShowDialog = DialogType.LicenseAttachedAnotherDevice;
                        break;
                    default:
                        ShowDialog = DialogType.UnknownError;
                        break;
                }
            });
        }, _ => !string.IsNullOrWhiteSpace(LicenseKey) && !string.IsNullOrWhiteSpace(LicenseCode));

        /// <summary>
        /// Reruns the startup sequence against whatever license is currently stored.
        /// </summary>
        public ICommand CheckLicenseCommand => new DelegateCommandAsync(async _ => await FirstCheckLicense());
        /// <summary>
        /// Closes the dialog host directly, without any license check.
        /// </summary>
        public ICommand CloseDialogCommand => new DelegateCommand(_ => DialogHost.Close("RootDialog"));
    }
}
