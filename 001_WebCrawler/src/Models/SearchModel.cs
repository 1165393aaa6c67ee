using System;
using System.Collections.Generic;

namespace WebCrawler.Models
{
  public class SearchModel
  {
    public string Target { get; set; }
    public List<SearchContentModel> ContentList { get; set; } = [];
    public List<SearchResultModel> ResultList { get; set; } = [];

    public void Clear()
    {
      Target = string.Empty;
      ContentList.Clear();
      ResultList.Clear();
    }

    /// <summary>
    /// Same as Clear, plus a forced garbage collection to free large page content at once.
    /// </summary>
    public void SuperClear()
    {
      Clear();
      GC.Collect();
    }
  }

  public class SearchResultModel
  {
    public string Url { get; set; }
  }

  /// <summary>
  /// Id links page content to its page record.
  /// </summary>
  public class SearchContentModel
  {
    public int Id { get; set; }
    public string Content { get; set; }
  }
}
