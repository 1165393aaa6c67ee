using System.Collections.Generic;
using WebCrawler.Helpers;

namespace WebCrawler.Models.Project
{
  /// <summary>
  /// One category node of the alert tree; Dictionary holds its alerts keyed by code and Count is
  /// their total.
  /// </summary>
  public class ContentAlertTreeViewModel : ObservableObject
  {
    public string Title { get; set; }
    public ContentAlertMessageType Type { get; set; }
    public int Count { get; set; }
    public Dictionary<int, AlertItemModel> Dictionary { get; set; } = new Dictionary<int, AlertItemModel>();

    private bool _isActive;
    public bool IsActive { get { return _isActive; } set { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
  }
}
