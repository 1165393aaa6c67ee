namespace WebCrawler.Models.Project
{
  /// <summary>
  /// One link address as written on pages; the same Path may be stored once with and once
  /// without nofollow.
  /// </summary>
  public class ProjectUrlModel
  {
    public int Id { get; set; }
    public string Path { get; set; }
    public bool NoFollow { get; set; }
  }
}
