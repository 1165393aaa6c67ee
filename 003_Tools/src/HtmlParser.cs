/*
 * Holds one HTML string and finds, counts, removes or replaces elements by tag name using string
 * scans and regular expressions, without building a tree. LoadHtml sets the working text.
 * CleanAndFixHtml, StripSpaces, Add and the in-place overloads rewrite it, while the overloads
 * that take an html argument work on that string and return a result. IndexOfOpenTag underlies
 * every manual scan and matches "<name" only when whitespace, '>' or '/' follows. Nested tags of
 * the same name are paired by counting the openings that come before each closing tag. Each
 * scanning loop stops at its first exception and keeps what it has done so far.
 */
using System.Text.RegularExpressions;
using Tools.Models;

namespace Tools;

public class HtmlParser
{
    /// <summary>
    /// Working text; it stays null until LoadHtml or Add is called.
    /// </summary>
    private string _html;
    /// <summary>
    /// Void elements, which have no closing tag. Only RemoveContentInHtmlElements checks this set,
    /// and the lookup is case-sensitive, so "BR" is not skipped.
    /// </summary>
    private readonly HashSet<string> _singleTags;

    /// <summary>
    /// Matches closing tags with spaces inside, such as "&lt;/ div &gt;", so TrimCloseElements can
    /// rewrite them to "&lt;/div&gt;" for the plain IndexOf searches.
    /// </summary>
    private static readonly Regex _closeTagRegex = new Regex(@"</\s*([A-z]+)\s*>", RegexOptions.Compiled);
    /// <summary>
    /// Characters that may end a tag name; IndexOfOpenTag also accepts any whitespace.
    /// </summary>
    private static HashSet<char> endOpenTagChars = new HashSet<char>() { ' ', '>', '/' };
    /// <summary>
    /// Quotes and spaces trimmed from both ends of an attribute value.
    /// </summary>
    private static char[] trimAttrValueChars = new char[] { '"', ' ', '\'' };
    public HtmlParser()
    {
        _singleTags = new HashSet<string> { "base", "br", "col", "command", "embed", "hr", "img", "input", "keygen", "link", "meta", "param", "source", "track", "wbr" };
    }

    public void LoadHtml(string html)
    {
        _html = html;
    }
    public string GetHtml()
    {
        return _html;
    }

    /// <summary>
    /// Closing tags are normalized first, then "&lt;!-- ... --&gt;" comments are removed.
    /// </summary>
    public void CleanAndFixHtml()
    {
        _html = StripCodeComments(TrimCloseElements(_html));
    }

    public void Add(string content) => _html += content;

    public void StripSpaces()
    {
        // Two or more spaces or &nbsp; in a row collapse to one space, so "a &nbsp; b" becomes "a
        // b".
        _html = Regex.Replace(_html, @"(\s|&nbsp;){2,}", " ", RegexOptions.IgnoreCase).Trim();
    }

    /// <summary>
    /// With null options WhatGet is null, so each element carries only Name and Position, and there
    /// is no count limit.
    /// </summary>
    public List<HtmlElement> FindHtmlElements(string tagName, HtmlParserSearchOptions? options = null) => Search(_html, tagName, options);
    public HtmlElement FindHtmlElement(string tagName, HtmlParserSearchOptions? options = null)
    {
        if (options == null)
        {
            options = new HtmlParserSearchOptions();
        }
        // Only WhatGet is copied from the caller's options, and MaxCount is forced to 1 so Search
        // stops at the first hit; the result is null when nothing matches.
        var items = Search(_html, tagName, new HtmlParserSearchOptions { WhatGet = options.WhatGet, MaxCount = 1 });
        return items?.FirstOrDefault();
    }

    public List<HtmlElement> FindHtmlElements(string html, string tagName, HtmlParserSearchOptions? options = null) => Search(html, tagName, options);
    public HtmlElement FindHtmlElement(string html, string tagName, HtmlParserSearchOptions? options = null)
    {
        if (options == null)
        {
            options = new HtmlParserSearchOptions();
        }
        var items = Search(html, tagName, new HtmlParserSearchOptions { WhatGet = options.WhatGet, MaxCount = 1 });
        return items?.FirstOrDefault();
    }

    /// <summary>
    /// Returns null, not an empty list, when nothing matches. Any exception ends the scan and keeps
    /// the elements found so far. "&lt;b" does not hit "&lt;br" or "&lt;body".
    /// </summary>
    private List<HtmlElement> Search(string html, string tagName, HtmlParserSearchOptions? options = null)
    {
        List<HtmlElement> output = null;
        int searchIndex = 0;
        var found = 0;
        // closeTag lacks the '>', so it also finds a closing tag that still has spaces before the
        // '>'.
        var findStr = "<" + tagName;
        var closeTag = "</" + tagName;
        while (true)
        {
            try
            {
                searchIndex = IndexOfOpenTag(html, findStr, searchIndex);
                if (searchIndex <= -1)
                {
                    break;
                }

                var item = new HtmlElement
                {
                    Name = tagName,
                    Position = searchIndex
                };
                // The first '>' after the tag name is taken as the end of the opening tag.
                var endOpenTagIndex = html.IndexOf(">", searchIndex + findStr.Length, StringComparison.InvariantCultureIgnoreCase);
                if (options?.WhatGet is HtmlParserWhatGet.GetOnlyAttributes or HtmlParserWhatGet.GetAttributesAndContent)
                {
                    // Takes the text between the tag name and '>', trimmed of spaces and slashes,
                    // and matches each name with an optional single-quoted, double-quoted or bare
                    // value; for <a href="x" disabled> the matches are href="x" and disabled.
                    var attributeMatches = Regex.Matches(html.Substring(searchIndex + findStr.Length, endOpenTagIndex - searchIndex - findStr.Length).Trim(' ', '/'), @"\b[a-zA-Z][\w-]*(?:\s*=\s*(?:'[^']*'|""[^""]*""|[^\s'""=]+))?");
                    if (attributeMatches.Count > 0)
                    {
                        item.Attributes = new();
                        foreach (Match m in attributeMatches)
                        {
                            // Splits on every '=' and trims the parts; href="?a=1" gives [href,
                            // "?a, 1"], which the last branch joins back into ?a=1.
                            var attrs = m.Value.Split("=", StringSplitOptions.TrimEntries);
                            if (attrs.Length == 1)
                            {
                                // Names are lowercased, an attribute with no value is stored as
                                // null, and TryAdd keeps the first of any duplicate names.
                                item.Attributes.TryAdd(attrs[0].ToLower().Trim(), null);
                            }
                            else if (attrs.Length == 2)
                            {
                                item.Attributes.TryAdd(attrs[0].ToLower().Trim(), attrs[1].Trim(trimAttrValueChars));
                            }
                            else if (attrs.Length > 2)
                            {
                                item.Attributes.TryAdd(attrs[0].ToLower().Trim(), string.Join('=', attrs[1..]).Trim(trimAttrValueChars));
                            }
                        }
                    }
                }

                if (options?.WhatGet is HtmlParserWhatGet.GetOnlyContent or HtmlParserWhatGet.GetAttributesAndContent)
                {
                    int closeStartIndex = endOpenTagIndex;
                    int tmpOpenIndex = endOpenTagIndex, tmpCloseIndex = 0;
                    // Skips nested tags of the same name: each further opening tag that comes
                    // before the next closing tag moves the search past one more closing tag.
                    while (true)
                    {
                        tmpOpenIndex = IndexOfOpenTag(html, findStr, tmpOpenIndex + 1);
                        tmpCloseIndex = html.IndexOf(closeTag, closeStartIndex, StringComparison.InvariantCultureIgnoreCase);
                        if (tmpOpenIndex == -1 || tmpOpenIndex > tmpCloseIndex)
                        {
                            break;
                        }
                        // The + 1 steps over the '>' of the closing tag just passed.
                        closeStartIndex = tmpCloseIndex + closeTag.Length + 1;
                    }
                    // For "<div><div>x</div>y</div>" the loop above skips the inner "</div" and
                    // the content is "<div>x</div>y"; without a closing tag the content runs to
                    // the end of html.
                    item.Content = html.Substring(endOpenTagIndex + 1, tmpCloseIndex > -1 ? tmpCloseIndex - endOpenTagIndex - 1 : html.Length - endOpenTagIndex - 1).Trim();
                }

                // The scan resumes right after this opening tag, so nested elements of the same
                // name are also returned as separate items.
                searchIndex = endOpenTagIndex + 1;
                output ??= new List<HtmlElement>();
                output.Add(item);
                found += 1;
                // A MaxCount of zero or less means no limit.
                if (options != null && options.MaxCount > 0 && found >= options.MaxCount)
                {
                    break;
                }
            }
            catch (Exception)
            {
                break;
            }
        }
        return output;
    }
    /// <summary>
    /// The lazy quantifier ends each match at the nearest "--&gt;", and [\s\S] lets a comment span
    /// lines.
    /// </summary>
    string StripCodeComments(string html) => Regex.Replace(html, "<!--[\\s\\S]*?-->", string.Empty, RegexOptions.CultureInvariant);

    public bool IsExistHtmlElement(string name)
    {
        // Case is ignored and only opening tags count; "</b>" doesn't match "b" because '/'
        // follows the '<'.
        return Regex.IsMatch(_html, $"<{name}[\\s>/]{{1}}", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
    public bool IsExistHtmlElement(string name, string html)
    {
        return Regex.IsMatch(html, $"<{name}[\\s>/]{{1}}", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    public int CountHtmlElement(string name)
    {
        // Counts opening tags only, by the same pattern as IsExistHtmlElement.
        return Regex.Matches(_html, $"<{name}[\\s>/]{{1}}", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Count;
    }
    public int CountHtmlElement(string name, string html)
    {
        return Regex.Matches(html, $"<{name}[\\s>/]{{1}}", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Count;
    }

    /// <summary>
    /// An element with no closing tag doesn't match the pattern and is left in place.
    /// </summary>
    public void RemoveHtmlElement(string name) => _html = RemoveHtmlElement(name, _html);
    public string RemoveHtmlElement(string name, string html)
    {
        // Nested tags of the same name are counted by the balancing group n, so the outer element
        // is removed whole; "<b" does not hit "<br".
        return Regex.Replace(html, $@"<{name}(?=[\s>/])[\s\S]*?>(?>(?<n><{name}(?=[\s>/]))|(?<-n><\/{name}>)|[\s\S])*?(?(n)(?!))<\/{name}>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Unlike the overload that takes html, this one doesn't normalize closing tags first.
    /// </summary>
    public void ReplaceHtmlElements(string[] names, string? value = null) => _html = ReplaceHtmlElementsBase(_html, names, value);
    public string ReplaceHtmlElements(string html, string[] names, string? value = null) => ReplaceHtmlElementsBase(TrimCloseElements(html), names, value);
    /// <summary>
    /// Replaces each whole element, tags included, with value (empty when null), processing one
    /// name at a time in array order. searchIndex stays at the insert point, so the text after the
    /// replacement is scanned next.
    /// </summary>
    string ReplaceHtmlElementsBase(string html, string[] names, string? value = null)
    {
        value ??= string.Empty;
        for (var i = 0; i < names.Length; i++)
        {
            int searchIndex = 0;
            string findStr = "<" + names[i];
            string closeTag = "</" + names[i] + ">";
            while (true)
            {
                try
                {
                    searchIndex = IndexOfOpenTag(html, findStr, searchIndex);
                    if (searchIndex == -1)
                    {
                        break;
                    }

                    // Same nesting count as in Search, but closeTag here includes the '>', so no
                    // extra step is needed past it.
                    int closeStartIndex = searchIndex + findStr.Length, tmpOpenIndex = searchIndex, tmpCloseIndex = 0;
                    while (true)
                    {
                        tmpOpenIndex = IndexOfOpenTag(html, findStr, tmpOpenIndex + findStr.Length);
                        tmpCloseIndex = html.IndexOf(closeTag, closeStartIndex, StringComparison.InvariantCultureIgnoreCase);
                        if (tmpOpenIndex == -1 || tmpOpenIndex > tmpCloseIndex)
                        {
                            break;
                        }
                        closeStartIndex = tmpCloseIndex + closeTag.Length;
                    }
                    // Without a closing tag, the text from the opening tag up to the next '<' (or
                    // the end) is replaced; "<img src=x>text<p>" becomes value + "<p>". Scanning
                    // for this name then stops.
                    if (tmpCloseIndex == -1)
                    {
                        var endIndex = html.IndexOf("<", searchIndex + findStr.Length, StringComparison.InvariantCultureIgnoreCase);
                        html = html.Remove(searchIndex, endIndex > -1 ? endIndex - searchIndex : html.Length - searchIndex).Insert(searchIndex, value);
                        break;
                    }

                    // Removes from the '<' of the opening tag through the '>' of the matching
                    // closing tag.
                    html = html.Remove(searchIndex, tmpCloseIndex - searchIndex + closeTag.Length).Insert(searchIndex, value);
                }
                catch (Exception)
                {
                    break;
                }
            }
        }
        return html;
    }

    /// <summary>
    /// Empties each listed element but keeps its tags, so "&lt;p
    /// a=1&gt;x&lt;b&gt;y&lt;/b&gt;&lt;/p&gt;" becomes "&lt;p a=1&gt;&lt;/p&gt;"; nested elements
    /// of the same name are emptied together with their parent.
    /// </summary>
    public void RemoveContentInHtmlElements(string[] tags)
    {
        for (var i = 0; i < tags.Length; i++)
        {
            if (_singleTags.Contains(tags[i]))
            {
                continue;
            }
            int searchIndex = 0;
            string findStr = "<" + tags[i];
            string closeTag = "</" + tags[i] + ">";

            while (true)
            {
                try
                {
                    searchIndex = IndexOfOpenTag(_html, findStr, searchIndex);
                    if (searchIndex == -1)
                    {
                        break;
                    }

                    // Moves to the '>' of the opening tag, so everything after it is removed.
                    searchIndex = _html.IndexOf('>', searchIndex + findStr.Length);

                    var closeTagIndex = _html.IndexOf(closeTag, searchIndex, StringComparison.InvariantCultureIgnoreCase);

                    // An opening tag of the same name before the first closing tag means nesting.
                    // Each further nested opening pushes the end to the next closing tag, until no
                    // opening tag lies before the current one.
                    var nextOpenTagIndex = IndexOfOpenTag(_html, findStr, searchIndex, closeTagIndex);
                    if (nextOpenTagIndex > -1)
                    {
                        do
                        {
                            closeTagIndex = _html.IndexOf(closeTag, closeTagIndex + closeTag.Length, StringComparison.InvariantCultureIgnoreCase);
                            if (closeTagIndex == -1)
                            {
                                break;
                            }
                            nextOpenTagIndex = IndexOfOpenTag(_html, findStr, nextOpenTagIndex + findStr.Length, closeTagIndex);
                        } while (nextOpenTagIndex != -1);
                    }

                    // An unmatched element is left alone, and the next search starts from its '>'.
                    if (closeTagIndex == -1)
                    {
                        continue;
                    }
                    _html = _html.Remove(searchIndex + 1, closeTagIndex - searchIndex - 1);
                    // After the removal the closing tag starts at searchIndex + 1, so this lands
                    // on its '>' and the next search starts past it.
                    searchIndex += closeTag.Length;
                }
                catch (Exception)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// "&lt;/ p &gt;" becomes "&lt;/p&gt;"; the captured name keeps its case.
    /// </summary>
    private string TrimCloseElements(string html) => _closeTagRegex.Replace(html, "</$1>");

    /// <summary>
    /// Index of the opening tag findStr ("&lt;name") from startIndex that is followed by whitespace,
    /// '&gt;' or '/', so "&lt;b" skips "&lt;br" and "&lt;body"; -1 if none starts before endIndex.
    /// </summary>
    private static int IndexOfOpenTag(string html, string findStr, int startIndex, int endIndex = int.MaxValue)
    {
        while ((startIndex = html.IndexOf(findStr, startIndex, StringComparison.InvariantCultureIgnoreCase)) > -1 && startIndex < endIndex)
        {
            // A hit at the very end of html, with no character after the name, is rejected;
            // otherwise the search steps past findStr and tries again.
            if (startIndex + findStr.Length < html.Length && (char.IsWhiteSpace(html[startIndex + findStr.Length]) || endOpenTagChars.Contains(html[startIndex + findStr.Length])))
            {
                return startIndex;
            }
            startIndex += findStr.Length;
        }
        return -1;
    }
}
