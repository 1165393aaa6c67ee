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

  public class WebScannerOpenGraphModel
  {
    /// <summary>
    /// Same fields as the UI Open Graph model, but Type is an enum, and Url models hold a set of
    /// errors instead of one.
    /// </summary>
    public WebScannerOpenGraphUrlModel Url { get; set; }
    public string Title { get; set; }
    public WebScannerOpenGraphTypeEnum? Type { get; set; }
    public List<WebsiteOpenGraphImage> Images { get; set; }
    public string SiteName { get; set; }
    public string Description { get; set; }
    public string Locale { get; set; }
    public List<string> LocaleAlternate { get; set; }
    public WebScannerOpenGraphVideoModel Video { get; set; }
    public WebScannerOpenGraphAudioModel Audio { get; set; }
  }

  public class WebsiteOpenGraphImage
  {
    public WebScannerOpenGraphUrlModel Url { get; set; }
    public WebScannerOpenGraphUrlModel SecureUrl { get; set; }
    public string Type { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    public string Alt { get; set; }
  }

  public class WebScannerOpenGraphVideoModel
  {
    public WebScannerOpenGraphUrlModel Url { get; set; }
    public WebScannerOpenGraphUrlModel SecureUrl { get; set; }
    public string Type { get; set; }
  }

  public class WebScannerOpenGraphAudioModel
  {
    public WebScannerOpenGraphUrlModel Url { get; set; }
    public WebScannerOpenGraphUrlModel SecureUrl { get; set; }
    public string Type { get; set; }
  }

  public class WebScannerOpenGraphUrlModel
  {
    /// <summary>
    /// The hash is computed on first read and then cached, so Url must be set before Hash is used;
    /// later changes to Url leave Hash stale.
    /// </summary>
    private readonly System.Lazy<int> _hash;

    public string Url { get; set; }
    public string ContentType { get; set; }
    public int? Status { get; set; }
    public int? Width { get; set; }
    public int? Height { get; set; }
    /// <summary>
    /// A set, so repeating the same error is stored only once.
    /// </summary>
    public HashSet<WebScannerOpenGraphUrlErrorEnum> Errors { get; set; } = [];

    public WebScannerOpenGraphUrlModel()
    {
      _hash = new System.Lazy<int>(CalculateHash);
    }

    public int Hash => _hash.Value;

    private int CalculateHash()
    {
      return new Tools.HashTool().GetHashCode(Url);
    }
  }

  public class WebScannerPageCanonicalModel
  {
    public string Url { get; set; }
    /// <summary>
    /// Page is the scanned page the canonical URL points to, when it was found.
    /// </summary>
    public WebScannerPageModel Page { get; set; }
    public ProjectPageCanonicalErrorEnum? Error { get; set; }
  }
}
