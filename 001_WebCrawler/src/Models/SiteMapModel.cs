/*
 * XmlSerializer maps these classes to urlset and url elements. Every url field is a string, so
 * lastmod, changefreq and priority are written exactly as set, and a null field is left out.
 */
using System.Xml.Serialization;

namespace WebCrawler.Models
{
  /// <summary>
  /// A sitemap file in the sitemaps.org 0.9 format, written with XmlSerializer.
  /// </summary>
  [XmlRoot("urlset", Namespace = "http://www.sitemaps.org/schemas/sitemap/0.9")]
  public class SiteMapModel
  {
    [XmlElement("url")]
    public SiteMapUrlModel[] Url { get; set; }
  }

  public class SiteMapUrlModel
  {
    [XmlElement("loc")]
    public string Location { get; set; }

    [XmlElement("lastmod")]
    public string LastModified { get; set; }

    [XmlElement("changefreq")]
    public string ChangeFreq { get; set; }

    [XmlElement("priority")]
    public string Priority { get; set; }
  }
}
