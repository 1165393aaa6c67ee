/*
 * Grid row for a file: adds the normalized URL, content type, size, last-modified time, download
 * time, internal flag and attempts to the base row.
 */
using System;

namespace WebCrawler.Models.MainWindow
{
  public class PageFileModel : PageBaseModel
  {
    public string UrlNormalized { get; set; }
    public string ContentType { get; set; }
    public long? ContentLength { get; set; }
    public DateTimeOffset? LastModified { get; set; }
    public long? DownloadTime { get; set; }
    public bool IsInternal { get; set; }
    public int Attempts { get; set; }
  }
}
