/*
 * An Open Graph image: plain and secure URL, type, optional pixel size and alt text.
 */
namespace WebCrawler.Models
{
  public class OpenGraphImageModel
  {
    public OpenGraphUrlModel Url { get; set; }
    public OpenGraphUrlModel SecureUrl { get; set; }
    public string Type { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public string Alt { get; set; }
  }
}
