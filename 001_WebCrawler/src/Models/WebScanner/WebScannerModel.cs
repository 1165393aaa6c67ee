using System.Collections.Concurrent;
using System.Collections.Frozen;

namespace WebCrawler.Models.WebScanner
{
  public class WebScannerModel
  {
    public SettingModel Settings { get; set; }
    public WebScannerRedirectTreeItemModel[] TreeRedirects { get; set; }
    public WebScannerPageModel[] Pages { get; set; }
    /// <summary>
    /// Concurrent, because redirects are recorded from several scanning tasks at once.
    /// </summary>
    public ConcurrentDictionary<string, WebScannerRedirectItemModel> RedirectDictionary { get; set; }
    /// <summary>
    /// Frozen, so it is built once and only read afterwards, keyed by URL hash.
    /// </summary>
    public FrozenDictionary<int, WebScannerStorageOriginalUrlModel> UrlStorage { get; set; }
  }
}
