/*
 * An Open Graph video: plain and secure URL and type.
 */
namespace WebCrawler.Models
{
  public class OpenGraphVideoModel
  {
    public OpenGraphUrlModel Url { get; set; }
    public OpenGraphUrlModel SecureUrl { get; set; }
    public string Type { get; set; }
  }
}
