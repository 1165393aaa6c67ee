namespace WebCrawler.Models.MainWindow
{
  /// <summary>
  /// Selects pages by alert code, by alert type, or by either; with neither set nothing matches.
  /// </summary>
  public class FilterPageModel
  {
    public int? ContentAlertCode { get; set; }
    public ContentAlertMessageType? ContentAlertType { get; set; }
  }
}
