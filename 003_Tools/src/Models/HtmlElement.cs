/*
 * One element found by HtmlParser: the tag name as searched, the index of its '<', inner content
 * and attributes when requested.
 */
namespace Tools.Models;

public class HtmlElement
{
    public string Name { get; set; }
    public int Position { get; set; }
    public string? Content { get; set; }
    public Dictionary<string, string?>? Attributes { get; set; }
    public string? GetAttribute(string name)
    {
        // Search lowercases attribute names, so a lookup by "HREF" returns null.
        if (Attributes?.ContainsKey(name) != true)
        {
            return null;
        }
        return Attributes[name];
    }
}
