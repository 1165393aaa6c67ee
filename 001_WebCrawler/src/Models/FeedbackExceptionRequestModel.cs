namespace WebCrawler.Models
{
  public class FeedbackExceptionRequestModel
  {
    /// <summary>
    /// The licence key, 0 without a licence.
    /// </summary>
    public long Key { get; set; }
    public string ProjectName { get; set; }
    /// <summary>
    /// Where the error happened, as steps joined with " > ".
    /// </summary>
    public string Path { get; set; }
    public string Message { get; set; }
  }
}
