using WebCrawler.Models.Project;

namespace WebCrawler.Models.MainWindow
{
  /// <summary>
  /// A redirect row; Pathway runs from the first hop to the last, and EndPoint is that last hop.
  /// </summary>
  public class PageRedirectModel : PageBaseModel
  {
    public ProjectRedirectItemModel[] Pathway { get; set; }
    public ProjectRedirectItemModel EndPoint { get; set; }
  }
}
