namespace WebCrawler.Models
{
  /// <summary>
  /// A labelled toggle kept in the settings. After loading from JSON, Content is a JsonElement,
  /// so read it through ToString.
  /// </summary>
  public class CheckBoxModel
  {
    public object Content { get; set; }
    public bool IsChecked { get; set; }
  }
}
