using System.Text.RegularExpressions;

namespace WebCrawler.Tools;

public partial class UrlTool
{
    /// <summary>
    /// A URL counts as readable when it has no query, only letters, digits and -._~ in the path,
    /// does not end in a numeric segment, and has at least one Latin letter.
    /// </summary>
    public bool IsHumanReadableUrl(string url, bool checkFragment = false)
    {
        Uri uri;
        try
        {
            // Relative URLs get a placeholder base only so that Uri can parse them; only the path
            // and query are examined.
            uri = url.StartsWith("http") ? new Uri(url) : new Uri(new Uri("https://domain.ru"), url);
        }
        catch
        {
            return false;
        }

        string localPath = uri.AbsolutePath;

        // Проверка query-параметров
        if (!string.IsNullOrEmpty(uri.Query))
        {
            // Any query string makes the URL unreadable, even an empty value such as "?a".
            return false;
        }

        // Проверка фрагмента
        if (checkFragment && !string.IsNullOrEmpty(uri.Fragment))
        {
            return false;
        }

        // Проверка на пустой путь или корень
        if (string.IsNullOrEmpty(localPath) || localPath == "/")
        {
            // The root path is accepted before the character and letter checks, which it would
            // otherwise fail.
            return true;
        }

        // Проверка допустимых символов в пути
        if (!RegexCorrectCharacters().IsMatch(localPath))
        {
            return false;
        }

        // Проверка на длинные числа в конце (100500)
        if (RegexLongNumericAtTheEnd().IsMatch(localPath))
        {
            // Rejects paths whose last segment is all digits, with or without a trailing slash,
            // e.g. "/news/100500/".
            return false;
        }
        
        // Если числа есть, то должно присутствовать одной хотя-бы одной буквы
        if (!RegexWord().IsMatch(localPath))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Percent-encoded characters are rejected, so paths with encoded non-Latin text count as
    /// unreadable.
    /// </summary>
    [GeneratedRegex(@"^[/a-zA-Z0-9\-\._~]*$")]
    private static partial Regex RegexCorrectCharacters();

    [GeneratedRegex(@"/\d+/?$")]
    private static partial Regex RegexLongNumericAtTheEnd();

    [GeneratedRegex(@"[a-zA-Z]")]
    private static partial Regex RegexWord();
}
