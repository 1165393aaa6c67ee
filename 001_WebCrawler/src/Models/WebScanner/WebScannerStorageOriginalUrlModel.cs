namespace WebCrawler.Models.WebScanner
{
  /// <summary>
  /// One link address as written on pages, stored once per scan under its own Id.
  /// </summary>
  public class WebScannerStorageOriginalUrlModel
  {
    /// <summary>
    /// The hash is cached on first read; Original and IsNoFollow must be set before then.
    /// </summary>
    private readonly System.Lazy<int> _hashOriginal;

    public int Id { get; set; }
    public string Original { get; set; }
    public string Normalized { get; set; }
    public bool IsNoFollow { get; set; }
    public WebScannerPageModel Page { get; set; }

    public WebScannerStorageOriginalUrlModel()
    {
      _hashOriginal = new System.Lazy<int>(CalculateHashOriginal);
    }

    public int HashOriginal => _hashOriginal.Value;

    private int CalculateHashOriginal()
    {
      // Same formula as WebScannerPageUrlModel.HashOriginal, because the storage is looked up
      // with the hash of a found link.
      return new Tools.HashTool().GetHashCode(Original + (IsNoFollow ? "1" : "0"));
    }
  }
}
