/*
 * Error-list row adding the normalized URL and the fetch attempt count.
 */
namespace WebCrawler.Models.MainWindow
{
  public class PageErrorModel : PageBaseModel
  {
    public string UrlNormalized { get; set; }
    public int Attempts { get; set; }
  }
}
