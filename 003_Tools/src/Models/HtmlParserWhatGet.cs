/*
 * Chooses whether a search fills attributes, inner content, or both.
 */
namespace Tools.Models;

public enum HtmlParserWhatGet
{
    GetOnlyAttributes,
    GetOnlyContent,
    GetAttributesAndContent
}
