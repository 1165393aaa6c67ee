namespace WebCrawler.Models
{
  public class FeedbackAddNewProjectRequestModel
  {
    /// <summary>
    /// The licence key, 0 without a licence.
    /// </summary>
    public long Key { get; set; }
    public string ProjectName { get; set; }
  }
}
