using System.Collections.Generic;
using System.Windows;
using WebCrawler.Helpers;

namespace WebCrawler.Models
{
  /// <summary>
  /// One node of the sitemap tree in the generator view; Children and Level describe its place in
  /// the tree.
  /// </summary>
  public class GeneratorSiteMapItemModel : ObservableObject
  {
    #region Основное
    public int Id { get; set; }
    public List<GeneratorSiteMapItemModel> Children { get; set; }
    public int Level { get; set; }
    /// <summary>
    /// Indent of 14 pixels per level, for example Level 3 gives a left margin of 42.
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

    private double _priority;
    public double Priority { get { return _priority; } set { _priority = value; OnPropertyChanged(nameof(Priority)); } }

    /// <summary>
    /// Every item starts as "daily" until changed.
    /// </summary>
    private string _changeFreq = "daily";
    public string ChangeFreq { get { return _changeFreq; } set { _changeFreq = value; OnPropertyChanged(nameof(ChangeFreq)); } }
    #endregion

    #region Вид
    private bool _isExcluded = false;
    public bool IsExcluded { get { return _isExcluded; } set { _isExcluded = value; OnPropertyChanged(nameof(IsExcluded)); } }

    private bool _isVisible = true;
    public bool IsVisible { get { return _isVisible; } set { _isVisible = value; OnPropertyChanged(nameof(IsVisible)); } }

    private bool _isAnyChildren = false;
    /// <summary>
    /// Read by the view to show the expand control only on nodes that have children.
    /// </summary>
    public bool IsAnyChildren { get { return _isAnyChildren; } set { _isAnyChildren = value; OnPropertyChanged(nameof(IsAnyChildren)); } }

    private bool _isChildrenVisible = true;
    public bool IsChildrenVisible { get { return _isChildrenVisible; } set { _isChildrenVisible = value; OnPropertyChanged(nameof(IsChildrenVisible)); } }

    private bool _isActive = true;
    public bool IsActive { get { return _isActive; } set { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }
    #endregion
  }
}
