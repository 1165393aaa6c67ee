/*
 * Internal-page row adding the normalized URL, size, download time and internal flag.
 */
namespace WebCrawler.Models.MainWindow
{
  public class PageInternalModel : PageBaseModel
  {
    public string UrlNormalized { get; set; }
    public long? ContentLength { get; set; }
    public long? DownloadTime { get; set; }
    public bool IsInternal { get; set; }
  }
}
