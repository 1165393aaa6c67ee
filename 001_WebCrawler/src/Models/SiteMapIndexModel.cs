using System.Xml.Serialization;

namespace WebCrawler.Models
{
  /// <summary>
  /// A sitemap index file in the sitemaps.org 0.9 format, listing the sitemap files.
  /// </summary>
  [XmlRoot("sitemapindex", Namespace = "http://www.sitemaps.org/schemas/sitemap/0.9")]
  public class SiteMapIndexModel
  {
    [XmlElement("sitemap")]
    public SiteMapIndexUrlModel[] SiteMap { get; set; }
  }

  public class SiteMapIndexUrlModel
  {
    [XmlElement("loc")]
    public string Location { get; set; }

    [XmlElement("lastmod")]
    public string LastModified { get; set; }
  }
}
