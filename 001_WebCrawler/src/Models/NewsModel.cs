/*
 * News feed payload: an array of items, each holding only a display URL.
 */
namespace WebCrawler.Models
{
  public class NewsModel
  {
    public NewsItemModel[] Data { get; set; }
  }

  public class NewsItemModel
  {
    public string DisplayUrl { get; set; }
  }
}
