using System.Collections.Generic;


namespace WebCrawler.Models
{
  /// <summary>
  /// Open Graph data for a page as shown in the UI; any member may be null when the page lacks the
  /// tag.
  /// </summary>
  public class OpenGraphModel
  {
    public OpenGraphUrlModel Url { get; set; }
    public string Title { get; set; }
    public string Type { get; set; }
    public List<OpenGraphImageModel> Images { get; set; }
    public string SiteName { get; set; }
    public string Description { get; set; }
    public string Locale { get; set; }
    public List<string> LocaleAlternate { get; set; }
    public OpenGraphVideoModel Video { get; set; }
    public OpenGraphAudioModel Audio { get; set; }
  }

  public class OpenGraphUrlModel
  {
    public string Url { get; set; }
    public string ContentType { get; set; }
    public int? Status { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    /// <summary>
    /// Null means the URL was checked without a recorded error, or not checked at all.
    /// </summary>
    public OpenGraphUrlError? Error { get; set; }
  }

  public class OpenGraphAudioModel
  {
    /// <summary>
    /// Url and SecureUrl are checked separately, so each carries its own status and error.
    /// </summary>
    public OpenGraphUrlModel Url { get; set; }
    public OpenGraphUrlModel SecureUrl { get; set; }
    public string Type { get; set; }
  }
}
