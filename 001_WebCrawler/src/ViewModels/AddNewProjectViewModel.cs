/*
 * View model for a dialog where the user enters a site address to add or open. SiteUrl keeps the
 * typed text lowercased and trimmed, and ExecuteCommand is enabled only while that text is
 * non-empty. When run, the command calls AddNewSite through AppState.UILocker. AddNewSite reduces
 * the URL to scheme, host and any non-default port, then hands it to
 * SettingService.AddOrOpenIsNew, unless it matches the site already in the settings. Any exception
 * during this shows an error message box instead.
 */
using System.Windows.Input;
using WebCrawler.Helpers;
using WebCrawler.Services;
using WebCrawler.Tools;

namespace WebCrawler.ViewModels;

public class AddNewProjectViewModel : ObservableObject
{
    private readonly SettingService _settingService;
    private readonly FeedbackService _feedbackService;

    public AddNewProjectViewModel(SettingService settingService, FeedbackService feedbackService)
    {
        _settingService = settingService;
        _feedbackService = feedbackService;
    }
    
    private bool _isLoad;

    private string _siteUrl = string.Empty;
    public string SiteUrl
    {
        get => _siteUrl;
        set
        {
            // Every read of SiteUrl, including the can-execute check and the Uri parse, sees this
            // normalized text.
            _siteUrl = value.ToLower().Trim();
            OnPropertyChanged(nameof(SiteUrl));
        }
    }
    
    public bool IsLoad
    {
        get => _isLoad;
        set
        {
            _isLoad = value;
            OnPropertyChanged(nameof(IsLoad));
        }
    }

    public ICommand ExecuteCommand
    {
        get
        {
            // A new DelegateCommand is built each time the property is read.
            return new DelegateCommand(delegate(object _)
                {
                    AppState.UILocker(async () => { await AddNewSite(); });
                },
                delegate(object _)
                {
                    return !string.IsNullOrEmpty(this.SiteUrl);
                });
        }
    }

    private async Task AddNewSite()
    {
        try
        {
            IsLoad = true;

            // Вылезет Exception, если это не ссылка.
            var uri = new Uri(this.SiteUrl);
            var siteAddress = (uri.Scheme is "https" && uri.Port == 443) || (uri.Scheme is "http" && uri.Port == 80)
                ? $"{uri.Scheme}://{uri.Host}"
                : $"{uri.Scheme}://{uri.Host}:{uri.Port}";
            
            // With a site already configured, that site's own address just clears the field and
            // closes the dialog; any other address is added or opened.
            if (string.IsNullOrEmpty(_settingService.Settings.Website.Url) || siteAddress != _settingService.Settings.Website.Url)
            {
                var isNewProject = await _settingService.AddOrOpenIsNew(siteAddress);
                this.SiteUrl = string.Empty;
                AppState.IsHasBeenAddedProject = true;
                MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, null);
                // Feedback is sent only when AddOrOpenIsNew returns true.
                if (isNewProject)
                    this._feedbackService.SendAddNewProject();
            }
            else
            {
                this.SiteUrl = string.Empty;
                MaterialDesignThemes.Wpf.DialogHost.CloseDialogCommand.Execute(null, null);
            }

        }
        catch
        {
            // An invalid URI and a failure inside AddOrOpenIsNew both end here with the same
            // message.
            await CustomMessageBox.ShowAsync(
                @"Некорректно указан адрес сайта",
                @"Ошибка",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }

        // This line runs after both success and the catch, because the catch swallows the
        // exception.
        IsLoad = false;
    }

    public ICommand ClearSiteUrlCommand
    {
        get
        {
            return new DelegateCommand(delegate(object _)
            {
                SiteUrl = string.Empty;
            });
        }
    }
}
