using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace WebCrawler.Models.WebScanner
{
  public class WebScannerPageModel
  {
    /// <summary>
    /// The hash is computed once on first use, so UrlNormalized must be set before
    /// HashUrlNormalized is read.
    /// </summary>
    private readonly System.Lazy<int> _hashUrlNormalized;

    public int Id { get; set; }
    public string UrlNormalized { get; set; }
    public bool IsInternal { get; set; }
    /// <summary>
    /// Null or empty means no robots rule forbids indexing.
    /// </summary>
    public Dictionary<string, string> RobotsRulesProhibitsIndexing { get; set; }
    public bool IsMetaTagProhibitsIndexing { get; set; }
    public bool IsXRobotsTagProhibitsIndexing { get; set; }
    public int StatusCode { get; set; }
    public long? DownloadTime { get; set; }
    public long ResponseTime { get; set; }
    public string ContentType { get; set; }
    public long? ContentLength { get; set; }
    public DateTimeOffset? LastModified { get; set; }
    /// <summary>
    /// Count of download tries made for the page.
    /// </summary>
    public int Attempts { get; set; }
    public string Error { get; set; }
    public WebScannerPageContentModel Content { get; set; }
    public ConcurrentDictionary<int, WebScannerStorageOriginalUrlModel> UrlOriginals { get; set; } = [];
    /// <summary>
    /// Maps another page's Id to a similarity score, filled concurrently during comparison.
    /// </summary>
    public ConcurrentDictionary<int, double> PageComparisons { get; set; } = [];

    public WebScannerPageModel()
    {
      _hashUrlNormalized = new System.Lazy<int>(CalculateHashUrlNormalized);
    }

    public int HashUrlNormalized => _hashUrlNormalized.Value;

    private int CalculateHashUrlNormalized()
    {
      return new Tools.HashTool().GetHashCode(UrlNormalized);
    }
  }
}
