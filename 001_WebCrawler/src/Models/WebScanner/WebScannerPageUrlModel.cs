using System;

namespace WebCrawler.Models.WebScanner
{
  /// <summary>
  /// One link found on a page, as written and in normalized form.
  /// </summary>
  public class WebScannerPageUrlModel
  {
    /// <summary>
    /// Both hashes are cached on first read; Original, Normalized and IsNoFollow must be set before
    /// then.
    /// </summary>
    private readonly System.Lazy<int> _hashOriginal;
    private readonly System.Lazy<int> _hashNormalized;

    public string Original { get; set; }
    public string Normalized { get; set; }
    public bool IsInternal { get; set; }
    public bool IsNoFollow { get; set; }
    public WebScannerPageModel Page { get; set; }

    public WebScannerPageUrlModel()
    {
      _hashOriginal = new System.Lazy<int>(CalculateHashOriginal);
      _hashNormalized = new System.Lazy<int>(CalculateHashNormalized);
    }

    public int HashOriginal => _hashOriginal.Value;
    public int HashNormalized => _hashNormalized.Value;

    private int CalculateHashOriginal()
    {
      // The nofollow flag is part of the hash, so the same link with and without nofollow gives
      // two entries; for example "/a" hashes as "/a1" or "/a0".
      return new Tools.HashTool().GetHashCode(Original + (IsNoFollow ? "1" : "0"));
    }

    private int CalculateHashNormalized()
    {
      return new Tools.HashTool().GetHashCode(Normalized);
    }
  }
}
