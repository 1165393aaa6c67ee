namespace WebCrawler.Models.Project
{
  /// <summary>
  /// The text shown for an alert code: what it is, why it matters and how to fix it.
  /// </summary>
  public class AlertMessageModel
  {
    public string Title { get; set; }
    public string Description { get; set; }
    public string MessageDanger { get; set; }
    public string MessageHowFix { get; set; }
    public ContentAlertMessageType Type { get; set; }
  }
}
