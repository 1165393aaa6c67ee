namespace WebCrawler.Models.WebScanner
{
  /// <summary>
  /// A redirect chain for one original URL of a redirecting page; EndPoint is the last hop of
  /// Pathway.
  /// </summary>
  public class WebScannerRedirectTreeItemModel
  {
    public int Id { get; set; }
    public int UrlId { get; set; }
    public int StatusCode { get; set; }
    public WebScannerRedirectItemModel[] Pathway { get; set; }
    public WebScannerRedirectItemModel EndPoint { get; set; }
  }
}
