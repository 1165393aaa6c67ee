using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace WebCrawler.Models
{
  public class RobotsModel
  {
    public List<RobotsUserAgentModel> UserAgents { get; set; } = new List<RobotsUserAgentModel>();
    public List<RobotsCleanParamModel> CleanParam { get; set; } = new List<RobotsCleanParamModel>();
    /// <summary>
    /// Unlike the lists, this set has no initial value and may be null, hence the null-conditional
    /// in Clear.
    /// </summary>
    public HashSet<string> SiteMaps { get; set; }

    public void Clear()
    {
      UserAgents.Clear();
      CleanParam.Clear();
      SiteMaps?.Clear();
    }
  }

  public class RobotsUserAgentModel
  {
    public string Name { get; set; }
    public List<RobotsUserAgentRuleModel> Allow { get; set; } = new List<RobotsUserAgentRuleModel>();
    public List<RobotsUserAgentRuleModel> Disallow { get; set; } = new List<RobotsUserAgentRuleModel>();
  }

  public class RobotsUserAgentRuleModel
  {
    public string Rule { get; set; }
    public Regex RegexObject { get; set; }
    /// <summary>
    /// Weight lets a match from one rule be ranked against a match from another.
    /// </summary>
    public int Weight { get; set; }
  }

  public class RobotsUserAgentResultModel
  {
    public string Rule { get; set; }
    public int Weight { get; set; }
  }

  public class RobotsCleanParamModel
  {
    /// <summary>
    /// Params holds the parameter names; RegexObject limits which paths they apply to.
    /// </summary>
    public string[] Params { get; set; }
    public Regex RegexObject { get; set; }
  }
}
