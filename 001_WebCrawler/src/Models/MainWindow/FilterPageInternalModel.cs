/*
 * Holds an optional alert code to filter internal pages by.
 */
namespace WebCrawler.Models.MainWindow
{
  public class FilterPageInternalModel
  {
    public int? ContentAlertCode { get; set; }
  }
}
