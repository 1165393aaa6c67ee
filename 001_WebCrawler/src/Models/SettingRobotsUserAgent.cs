namespace WebCrawler.Models
{
  /// <summary>
  /// A user agent section of robots.txt; IsEnable marks the one whose rules the scanner follows.
  /// </summary>
  public class SettingRobotsUserAgent
  {
    public string UserAgent { get; set; }
    public bool IsEnable { get; set; }
  }
}
