namespace WebCrawler.Models.MainWindow
{
  /// <summary>
  /// A grid row for one original URL of a page: Id is the page, UrlId and UrlOriginal the link as
  /// written.
  /// </summary>
  public class PageBaseModel
  {
    public int Id { get; set; }
    public int UrlId { get; set; }
    public string UrlOriginal { get; set; }
    public int StatusCode { get; set; }
    /// <summary>
    /// "nofollow" for a nofollow link, otherwise empty or null.
    /// </summary>
    public string Rel { get; set; }
    public string WhoProhibitsIndexing { get; set; }
    public string Error { get; set; }
    public long ResponseTime { get; set; }
  }
}
