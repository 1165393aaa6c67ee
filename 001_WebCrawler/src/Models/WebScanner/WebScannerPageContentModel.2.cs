using System.Collections.Generic;
using Tools.Models;

namespace WebCrawler.Models.WebScanner
{
  public class WebScannerPageContentModel
  {
    public string HtmlRaw { get; set; }
    public int TextLength { get; set; }
    /// <summary>
    /// Set of text hashes, used to compare page content for duplicates.
    /// </summary>
    public HashSet<int> TextHashSetInt { get; set; }
    public string Title { get; set; }
    /// <summary>
    /// Null hashes mean the element was missing; TitleCount also records how many titles the page
    /// has.
    /// </summary>
    public int? TitleHash { get; set; }
    public int TitleCount { get; set; }
    public string Description { get; set; }
    public int? DescriptionHash { get; set; }
    public HtmlElement[] MetaTags { get; set; }
    public WebScannerOpenGraphModel OpenGraph { get; set; }
    public WebScannerPageCanonicalModel Canonical { get; set; }
    public string H1 { get; set; }
    public string Text { get; set; }
    public int? H1Hash { get; set; }
    public HtmlElement[] HList { get; set; }
    public HtmlElement[] ImageList { get; set; }
    /// <summary>
    /// Keyed by URL hash, holding the links as written on the page.
    /// </summary>
    public Dictionary<int, WebScannerStorageOriginalUrlModel> OriginalUrlListInPage { get; set; }
  }
}
