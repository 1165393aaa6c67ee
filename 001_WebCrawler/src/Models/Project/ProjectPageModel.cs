using System;
using System.Collections.Generic;

namespace WebCrawler.Models.Project
{
  /// <summary>
  /// One scanned page as loaded from the project database. It is not a PageBaseModel, so the
  /// view model can tell a page row from a link row.
  /// </summary>
  public class ProjectPageModel
  {
    public int Id { get; set; }
    /// <summary>
    /// Ids of every original URL that leads to this page.
    /// </summary>
    public int[] UrlOriginalIdArray { get; set; }
    public string UrlNormalized { get; set; }
    public bool IsInternal { get; set; }
    public int StatusCode { get; set; }
    public DateTimeOffset? LastModified { get; set; }
    public long? ContentLength { get; set; }
    public long ResponseTime { get; set; }
    public long? DownloadTime { get; set; }
    public string ContentType { get; set; }
    public int Attempts { get; set; }
    public string Error { get; set; }

    /// <summary>
    /// Maps a robots.txt user agent to the rule that forbids this page for it; null when none
    /// does.
    /// </summary>
    public Dictionary<string, string> RobotsRulesProhibitsIndexing { get; set; }
    public bool IsXRobotsTagProhibitsIndexing { get; set; }
    public bool IsMetaTagProhibitsIndexing { get; set; }
    /// <summary>
    /// Ids of the URLs found in the content of this page.
    /// </summary>
    public HashSet<int> ContentUrlIdHashSetInPage { get; set; }

    /// <summary>
    /// Null when nothing forbids indexing, otherwise the sources joined with ", ", for example
    /// "robots.txt (Yandex, *), X-Robots-Tag".
    /// </summary>
    public string WhoProhibitsIndexing
    {
      get
      {
        List<string> sources = [];

        if (RobotsRulesProhibitsIndexing is { Count: > 0 })
        {
          sources.Add($"robots.txt ({string.Join(", ", RobotsRulesProhibitsIndexing.Keys)})");
        }

        if (IsXRobotsTagProhibitsIndexing)
        {
          sources.Add("X-Robots-Tag");
        }

        if (IsMetaTagProhibitsIndexing)
        {
          sources.Add("<meta name='robots'>");
        }

        return sources.Count > 0 ? string.Join(", ", sources) : null;
      }
    }

    public string ContentTitle { get; set; }
    public string ContentMetaDescription { get; set; }
    public string ContentMetaCanonical { get; set; }
    public string ContentTagH1 { get; set; }

    /// <summary>
    /// Set by AlertService.SetAlertToPage each time the page list is rebuilt.
    /// </summary>
    public ContentAlertMessageType AlertLevel { get; set; }
    public int AlertErrorCount { get; set; }
    public int AlertWarningCount { get; set; }
    public int AlertRecommendationCount { get; set; }
  }
}
