/*
 * External-link row adding size, download time and the internal flag.
 */
namespace WebCrawler.Models.MainWindow
{
  public class PageExternalModel : PageBaseModel
  {
    public long? ContentLength { get; set; }
    public long? DownloadTime { get; set; }
    public bool IsInternal { get; set; }
  }
}
