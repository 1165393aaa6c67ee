namespace WebCrawler.Models.WebScanner
{
  /// <summary>
  /// One redirect response; Location is null when the response named no target.
  /// </summary>
  public class WebScannerRedirectItemModel
  {
    public string Path { get; set; }
    public string Location { get; set; }
    public int StatusCode { get; set; }
    public long ResponseTime { get; set; }
  }
}
