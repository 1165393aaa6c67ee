using System.Collections.Generic;
using System.Windows;
using WebCrawler.Helpers;

namespace WebCrawler.Models
{
  /// <summary>
  /// One node of the page tree in the llms.txt generator view; Children and Level describe its
  /// place in the tree.
  /// </summary>
  public class GeneratorLLMSItemModel : ObservableObject
  {
    #region Основное
    public int Id { get; set; }
    public List<GeneratorLLMSItemModel> Children { get; set; }
    public int Level { get; set; }
    /// <summary>
    /// Indent of 14 pixels per level, as in the sitemap tree.
    /// </summary>
    public Thickness LevelThickness { get { return new Thickness(Level * 14, 0, 0, 0); } }

    public string Url { get; set; }
    public string Path { get; set; }
    public string Query { get; set; }
    /// <summary>
    /// Hash codes of the path segments, compared to find the parent node without comparing strings.
    /// </summary>
    public int[] PathSegmentsHashCode { get; set; }
    /// <summary>
    /// Robots rules that forbid indexing this URL; an empty or null array means none apply.
    /// </summary>
    public string[] RobotsRulesProhibitsIndexing { get; set; }
    public bool IsXRobotsTagProhibitsIndexing { get; set; }
    public bool IsMetaTagProhibitsIndexing { get; set; }

    public string Title { get; set; }
    public string Description { get; set; }
    #endregion

    #region Вид
    private bool _isExcluded = false;
    public bool IsExcluded { get { return _isExcluded; } set { _isExcluded = value; OnPropertyChanged(nameof(IsExcluded)); } }

    private bool _isVisible = true;
    public bool IsVisible { get { return _isVisible; } set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); } }

    private bool _isChildrenVisible = true;
    public bool IsChildrenVisible { get { return _isChildrenVisible; } set { _isChildrenVisible = value; OnPropertyChanged(nameof(IsChildrenVisible)); } }

    /// <summary>
    /// Starts off: the view model selects pages itself, up to its limit of 1000.
    /// </summary>
    private bool _isActive = false;
    public bool IsActive { get { return _isActive; } set { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
    #endregion
  }
}
