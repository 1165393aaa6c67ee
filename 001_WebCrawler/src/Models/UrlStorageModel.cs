using System;

namespace WebCrawler.Models
{
  public class UrlStorageModel
  {
    /// <summary>
    /// Each new instance gets a fresh Id unless the value is overwritten.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Url { get; set; }
    public bool IsNoFollow { get; set; }
  }
}
