/*
 * Loads robots.txt text, either from the configured site or from a local copy in settings, and
 * parses it into user-agent groups with Allow and Disallow regex rules and weights, plus
 * Clean-param entries and sitemap URLs. Load is the entry point: it clears the shared Robots
 * model, gets the content, replaces Robots with the parsed result, and then adjusts the scanner's
 * RobotsUserAgent setting. Exceptions raised while fetching or parsing are swallowed in Load, so
 * the model can end up empty.
 */
using System.Net;
using System.Text.RegularExpressions;
using Tools.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using WebCrawler.Models;
using WebCrawler.Services;

namespace WebCrawler.Services
{
    public class RobotsService
    {
        /// <summary>
        /// Replaced as a whole by each successful Load, so a reference held from before a reload
        /// keeps the old rules.
        /// </summary>
        public RobotsModel Robots;

        private SettingService _settingService;
        private readonly IHttpClientFactory _httpClientFactory;

        public RobotsService(SettingService settingService, IHttpClientFactory httpClientFactory)
        {
            Robots = new RobotsModel();
            _settingService = settingService;
            _httpClientFactory = httpClientFactory;
        }

        public HashSet<string> GetSiteMaps()
        {
            // Parse creates this set only on the first Sitemap line it meets, so without one it is
            // whatever RobotsModel sets by default.
            return Robots.SiteMaps;
        }

        public async Task<string> GetRobotsFileFromSite()
        {
            SettingScannerModel scannerModel = _settingService.Settings.Scanner;
            string userAgent;

            // Проверяем, существует ли пользователь агент в списке
            if (scannerModel.UserAgentList.TryGetValue(scannerModel.UserAgent, out userAgent) &&
                !string.IsNullOrWhiteSpace(userAgent))
            {
                // Если пользователь агент найден и имя приемлемо, ничего не меняем.
            }
            else
            {
                // В противном случае используем первый доступный пользователь агент.
                userAgent = scannerModel.UserAgentList.Values.First();
            }

            using var client = _httpClientFactory.CreateClient("HttpClient-2");
            client.Timeout = TimeSpan.FromMilliseconds(10000);
            client.DefaultRequestHeaders.UserAgent.TryParseAdd(userAgent);
            // A null response from this extension is treated the same as a non-OK status below.
            using var response = await client.GetByAttemptAsync(_settingService.Settings.Website.Url + "/robots.txt", 3);
            
            // Both exceptions in this method are caught and discarded by Load.
            if (response == null || response.StatusCode != HttpStatusCode.OK)
            {
                throw new Exception("У сайта нет файла robots.txt");
            }

            string content = (await response.Content.ReadAsStringAsync()).Trim();
            if (string.IsNullOrEmpty(content))
            {
                throw new Exception("файл robots.txt пуст");
            }

            return content;
        }

        public RobotsModel Parse(string content)
        {
            var robots = new RobotsModel();
            // TrimEntries also strips the carriage return left by CRLF line endings, and blank
            // lines are dropped.
            string[] lines = content.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var line in lines)
            {
                // Directives must start the line and are matched case-insensitively; 11 is the
                // length of "User-Agent:".
                if (line.IndexOf("User-Agent:", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    robots.UserAgents.Add(new RobotsUserAgentModel()
                    {
                        Name = line.Substring(11, line.Length - 11).Trim()
                    });
                }
                else if (line.IndexOf("Allow:", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Rules attach to the most recent User-Agent group; with no group yet the
                    // index is -1 and the indexer throws. An empty Allow value is kept and becomes
                    // "^", which matches everything.
                    var ruleModel = new RobotsUserAgentRuleModel();
                    // A trailing "*$" is reduced to "*" because a final wildcard already matches
                    // any tail.
                    string ruleCode = line.Substring(6, line.Length - 6).Trim().Replace("*$", "*");
                    ruleModel.RegexObject = new Regex(RuleTransform(ruleCode), RegexOptions.IgnoreCase);
                    ruleModel.Weight = ruleCode.TrimEnd('$').Replace("*", string.Empty).Length;

                    robots.UserAgents[robots.UserAgents.Count - 1].Allow.Add(ruleModel);
                }
                else if (line.IndexOf("Disallow:", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    string ruleCode = line.Substring(9, line.Length - 9).Trim();
                    // Empty Disallow lines are skipped, so they add no rule.
                    if (!string.IsNullOrWhiteSpace(ruleCode))
                    {
                        var ruleModel = new RobotsUserAgentRuleModel
                        {
                            Rule = ruleCode
                        };
                        ruleCode = ruleCode.Replace("*$", "*");
                        ruleModel.RegexObject = new Regex(RuleTransform(ruleCode), RegexOptions.IgnoreCase);
                        ruleModel.Weight = ruleCode.TrimEnd('$').Replace("*", string.Empty).Length;

                        robots.UserAgents[robots.UserAgents.Count - 1].Disallow.Add(ruleModel);
                    }
                }
                else if (line.IndexOf("Clean-param:", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // A Clean-param line with nothing after the colon leaves parts empty, and
                    // parts[0] throws.
                    string[] parts = line.Substring(12, line.Length - 12).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                    var ruleModel = new RobotsCleanParamModel
                    {
                        Params = parts[0].Split('&', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    };

                    // A path of "/" leaves RegexObject unset; this regex is built without
                    // IgnoreCase.
                    if (parts.Length > 1 && parts[1] != "/")
                    {
                        ruleModel.RegexObject = new Regex(RuleTransform(parts[1]));
                    }

                    robots.CleanParam.Add(ruleModel);
                }
                else if (line.IndexOf("Sitemap:", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (robots.SiteMaps == null)
                    {
                        robots.SiteMaps = new HashSet<string>();
                    }
                    robots.SiteMaps.Add(line.Substring(8, line.Length - 8).Trim());
                }
            }

            return robots;
        }

        public async Task Load()
        {
            try
            {
                // Cleared first so a failed fetch or parse leaves no stale rules.
                Robots.Clear();
                string? content =
                    _settingService.Settings.Scanner.UseRobotsLocalFile
                        ? _settingService.Settings.Scanner.RobotsLocalFile
                        : await GetRobotsFileFromSite();
                if (!string.IsNullOrWhiteSpace(content))
                {
                    Robots = Parse(content);
                }
            }
            catch (Exception)
            {
            }
            
            // When the configured agent name matches no group exactly (case-sensitive), it is
            // switched to "*" if present, otherwise to the first group's name.
            if (Robots.UserAgents != null && Robots.UserAgents.Count > 0
                                          && Robots.UserAgents.All(x=> x.Name != _settingService.Settings.Scanner.RobotsUserAgent))
            {
                _settingService.Settings.Scanner.RobotsUserAgent = Robots.UserAgents
                    .Any(x => x.Name == "*")
                        ? "*"
                        : Robots.UserAgents.First().Name;
            }
        }

        private string RuleTransform(string rule)
        {
            // Example: "/a*b$" is escaped to "/a\*b\$", then "\*" becomes ".*", and the escaped
            // end anchor is restored below, giving "^/a.*b$".
            string pattern = Regex.Escape(rule).Replace("\\*", ".*");
            if (pattern.EndsWith("\\$", StringComparison.Ordinal))
            {
                pattern = pattern.Substring(0, pattern.Length - 2) + "$";
            }

            // Anchored only at the start, so a rule without "$" matches any URL that begins with
            // it.
            return "^" + pattern;
        }
    }
}
