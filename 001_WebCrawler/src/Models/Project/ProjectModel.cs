using System.Collections.Frozen;

namespace WebCrawler.Models.Project
{
  /// <summary>
  /// The loaded project data; each member stays null until its load has run.
  /// </summary>
  public class ProjectModel
  {
    public ProjectPageModel[] Pages { get; set; }
    public FrozenDictionary<int, ProjectUrlModel> UrlDictionary { get; set; }
    /// <summary>
    /// Keyed by the absolute address that answered with the redirect.
    /// </summary>
    public FrozenDictionary<string, ProjectRedirectItemModel> RedirectDictionary { get; set; }

    public void Clear()
    {
      Pages = null;
      UrlDictionary = null;
      RedirectDictionary = null;
    }
  }
}
