namespace WebCrawler.Models.Project
{
  /// <summary>
  /// One redirect response of the loaded project; Location is null when the response named no
  /// target.
  /// </summary>
  public class ProjectRedirectItemModel
  {
    public string Path { get; set; }
    public string Location { get; set; }
    public int StatusCode { get; set; }
    public long ResponseTime { get; set; }
  }
}
