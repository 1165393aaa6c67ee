using WebCrawler.Helpers;

namespace WebCrawler.Models.Project
{
  /// <summary>
  /// One alert code with its count, either for one page or summed over the project in the alert
  /// tree.
  /// </summary>
  public class AlertItemModel : ObservableObject
  {
    public int Code { get; set; }
    public int Count { get; set; }
    public AlertMessageModel Message { get; set; }

    /// <summary>
    /// Marks the alert whose filter is applied to the page lists.
    /// </summary>
    private bool _isActive;
    public bool IsActive { get { return _isActive; } set { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
  }
}
