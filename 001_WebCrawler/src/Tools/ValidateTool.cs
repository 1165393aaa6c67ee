using System.Text.RegularExpressions;

namespace WebCrawler.Tools;

public class ValidateTool
{
    /// <summary>
    /// Heuristic check: all three patterns must be found somewhere in the string, with no order or
    /// position required.
    /// </summary>
    public bool ValidateUserAgent(string userAgent)
    {
        if (string.IsNullOrWhiteSpace(userAgent))
        {
            return false;
        }

        // Базовые параметры браузера
        string[] patterns = 
        [
            @"Mozilla/\d+\.\d+",       // Протокол
            @"\(.*\)",                 // Информация о системе (в скобках)
            @"AppleWebKit|Gecko|Edge|Chrome" // Движок браузера
        ];

        // Проверяем каждый паттерн
        foreach (var pattern in patterns)
        {
            // The engine pattern is unanchored, so any occurrence of these names passes, for
            // example "Chrome" inside a longer token.
            if (!Regex.IsMatch(userAgent, pattern))
            {
                return false; // Обязательных паттернов нет, значит фейк
            }
        }

        return true;
    }
}
