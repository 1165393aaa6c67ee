/*
 * Applies parsed robots.txt rules held in a RobotsModel to URLs. UrlCleanParam strips query
 * parameters named by Clean-param entries whose path pattern matches. WhoDisallow reports, per
 * user agent, the disallow rule that blocks a path unless a heavier allow rule overrides it. Both
 * methods read only the Robots field, so replacing it changes every later result.
 */
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Web;
using WebCrawler.Models;

namespace WebCrawler.Tools;

public class RobotsTool(RobotsModel robots)
{
    public RobotsModel Robots = robots;

    /// <summary>
    /// Each Clean-param entry without a regex applies to every path. Removals from all applying
    /// entries go into one parsed query, so they add up. Example: "/p?id=1&amp;utm=x" with Params
    /// [utm] comes back as an absolute URL ending in "/p?id=1".
    /// </summary>
    public string UrlCleanParam(string url)
    {
        if (url.Contains('?'))
        {
            var uri = new UriBuilder(url);
            NameValueCollection collection = null; // Для оптимизации по памяти

            foreach (var item in Robots.CleanParam)
            {
                if (item.RegexObject != null && !item.RegexObject.IsMatch(uri.Path)) continue;

                // Ленивая инициализация
                collection ??= HttpUtility.ParseQueryString(uri.Query);
                foreach (var param in item.Params)
                {
                    collection.Remove(param);
                }

                uri.Query = collection.ToString();
            }

            // Если коллекция не была инициализирована, то все параметры отсутствуют
            if (collection != null) return uri.Uri.AbsoluteUri;
        }

        // Reached when there is no query or no entry applied, so the string is returned exactly as
        // given.
        return url;
    }
    
    /// <summary>
    /// Returns null when no user agent blocks the path. Otherwise it returns a map from agent name
    /// to its deciding disallow rule, and TryAdd keeps the first entry if a name repeats.
    /// </summary>
    public Dictionary<string, string> WhoDisallow(string localPath)
    {
        Dictionary<string, string> dictResult = null;
        foreach (var item in Robots.UserAgents)
        {
            RobotsUserAgentResultModel decidingDisallow = null;
            List<RobotsUserAgentResultModel> resultDisallow = [];
            var isAllow = true;
            foreach (var itemDisallow in item.Disallow)
            {
                var matchDisallow = itemDisallow.RegexObject.Match(localPath);
                // A rule counts only when its regex matches at index 0, that is, as a prefix of
                // the path.
                if (matchDisallow is { Success: true, Index: 0 })
                {
                    var resultModel = new RobotsUserAgentResultModel
                    {
                        Rule = itemDisallow.Rule, Weight = itemDisallow.Weight
                    };
                    resultDisallow.Add(resultModel);
                    isAllow = false;
                }
            }

            // Если запрет согласно правилам
            if (!isAllow)
            {
                // Оставляем запрет или меняем на разрешение, если в правилах оно предусмотрено
                foreach (var itemAllow in item.Allow)
                {
                    var matchAllow = itemAllow.RegexObject.Match(localPath);
                    if (matchAllow is { Success: true, Index: 0 })
                    {
                        // Находим индекс в таблице
                        var indexFind = 0;
                        // Walks the matched disallows in rule order and stops at the first one
                        // heavier than this allow, which becomes the deciding rule. Example:
                        // disallow weights 5 then 10 with allow 8 counts 1 of 2 and blocks by the
                        // 10 rule. An allow of 12 counts 2 of 2 and permits.
                        foreach (var resultModelDisallow in resultDisallow)
                        {
                            if (itemAllow.Weight >= resultModelDisallow.Weight)
                            {
                                indexFind++;
                            }
                            else // Если вес меньше текущего, то дальше нет смысла проверять
                            {
                                decidingDisallow = resultModelDisallow;
                                break;
                            }
                        }

                        isAllow = indexFind == resultDisallow.Count;
                        if (isAllow) // Если разрешений больше
                        {
                            break;
                        }
                    }
                }
            }

            // If no deciding rule was set, the heaviest matched disallow is reported.
            if (!isAllow) // Если сработал хотя-бы одни запрет
            {
                // Если решающий запрет не назначен
                decidingDisallow ??= resultDisallow.OrderByDescending(x => x.Weight).FirstOrDefault();

                dictResult ??= new Dictionary<string, string>();
                dictResult.TryAdd(item.Name, decidingDisallow.Rule);
            }
        }

        return dictResult;
    }
    
}
