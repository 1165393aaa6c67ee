/*
 * Exercises an HtmlParser that keeps one loaded document: each test loads markup with LoadHtml,
 * then searches, removes, replaces or cleans it, and reads the result back with GetHtml. Overloads
 * that take an HTML string as their first argument work on that string and return a result instead
 * of using the loaded document. Search options choose whether attributes, content or both are
 * filled in, and can cap how many matches come back.
 */
using Tools;
using Tools.Models;

namespace Tests.Tools;

public class HtmlParserTests
{
    [Fact]
    public void FindsElementsWithAttributesAndContentIncludingNestedOfSameName()
    {
        var parser = new HtmlParser();
        // The upper-case tag and the quoted value holding '?' and '=' check that tag names match
        // regardless of case and that attribute parsing does not split on '=' inside quotes;
        // hidden has no value at all.
        parser.LoadHtml("<DIV id=\"a\" class='x' hidden data-u=\"a?b==c=\"><div>inner</div>tail</div><p>t</p>");

        var divs = parser.FindHtmlElements("div", new HtmlParserSearchOptions(HtmlParserWhatGet.GetAttributesAndContent));

        // The nested inner div counts as a second match, returned after the outer one in document
        // order.
        Assert.Equal(2, divs.Count);
        Assert.Equal("a", divs[0].GetAttribute("id"));
        Assert.Equal("x", divs[0].GetAttribute("class"));
        Assert.True(divs[0].Attributes!.ContainsKey("hidden"));
        Assert.Equal("a?b==c=", divs[0].GetAttribute("data-u"));
        // Content runs to the matching close tag, not the first one, so it keeps the inner div and
        // the trailing text.
        Assert.Equal("<div>inner</div>tail", divs[0].Content);
        Assert.Equal("inner", divs[1].Content);
        // An element with no attributes yields null Attributes, not an empty dictionary, even when
        // attributes were requested.
        Assert.Null(divs[1].Attributes);

        var onlyContent = parser.FindHtmlElement("p", new HtmlParserSearchOptions(HtmlParserWhatGet.GetOnlyContent));
        Assert.Equal("t", onlyContent.Content);
        Assert.Null(onlyContent.Attributes);
        Assert.Null(parser.FindHtmlElement("div", new HtmlParserSearchOptions(HtmlParserWhatGet.GetOnlyAttributes)).Content);
        // The second option argument caps the result at one match although two divs exist.
        Assert.Single(parser.FindHtmlElements("div", new HtmlParserSearchOptions(HtmlParserWhatGet.GetOnlyAttributes, 1)));
        // No match gives null rather than an empty list.
        Assert.Null(parser.FindHtmlElements("span"));
        Assert.Equal("a<div>b<div>c</div></div>", parser.FindHtmlElement("<div>a<div>b<div>c</div></div></div>x", "div", new(HtmlParserWhatGet.GetOnlyContent)).Content);
        // The void br inside b must not be treated as an open tag waiting for its own close.
        Assert.Equal("x<br>y", Assert.Single(parser.FindHtmlElements("<body><b>x<br>y</b></body>", "b", new(HtmlParserWhatGet.GetOnlyContent))).Content);
    }

    [Fact]
    public void RemovesAndReplacesElements()
    {
        var parser = new HtmlParser();
        // The script body contains a quoted '<b>', and the two script elements differ in case;
        // removing by name must drop both whole elements.
        parser.LoadHtml("a<script type=\"x\">var s = '<b>';</script>b<SCRIPT>x</SCRIPT>c");
        parser.RemoveHtmlElement("script");
        Assert.Equal("abc", parser.GetHtml());

        // A closing tag written with spaces still closes, and a nested b is replaced together with
        // its parent, giving one X per outer element.
        Assert.Equal("1 X 2 X", parser.ReplaceHtmlElements("1 <b>x<b>y</b></ b > 2 <b>z</b>", new[] { "b" }, "X"));
        // The br between the elements survives, while the br inside the second b goes with it.
        Assert.Equal("X|<br>X", parser.ReplaceHtmlElements("<b>1<b>2<b>3</b></b></b>|<br><b>4<br></b>", new[] { "b" }, "X"));
        Assert.Equal("<br>x!", parser.RemoveHtmlElement("b", "<br>x<b>y<b>z</b></b>!"));

        parser.LoadHtml("<ul><li>a</li><li>b</li></ul><br>");
        // Called without replacement text, the matched elements are removed outright, including
        // the void br.
        parser.ReplaceHtmlElements(new[] { "li", "br" });
        Assert.Equal("<ul></ul>", parser.GetHtml());
    }

    [Fact]
    public void RemovesContentInsideElementsButKeepsTheTags()
    {
        var parser = new HtmlParser();
        parser.LoadHtml("<p class=\"a\">one<p>two</p></p>x<p>three</p><br>");
        // The nested p is content of the outer p and disappears with it; the outer tag keeps its
        // attribute, and br has nothing to empty.
        parser.RemoveContentInHtmlElements(new[] { "p", "br" });
        Assert.Equal("<p class=\"a\"></p>x<p></p><br>", parser.GetHtml());
        parser.LoadHtml("<br>x<b>1<br>2</b><div><div>z</div></div>");
        parser.RemoveContentInHtmlElements(new[] { "b", "div" });
        Assert.Equal("<br>x<b></b><div></div>", parser.GetHtml());
    }

    [Fact]
    public void CleanAndFixHtmlNormalisesClosingTagsAndDropsComments()
    {
        var parser = new HtmlParser();
        parser.LoadHtml("<div>a<!-- <div>hidden</div> -->b</ div ><!--\nmulti\n-->");
        // The commented-out div must not be seen as an element, the spaced closing tag is
        // rewritten as a plain close tag, and the multi-line comment is dropped.
        parser.CleanAndFixHtml();
        Assert.Equal("<div>ab</div>", parser.GetHtml());
        Assert.Equal("ab", parser.FindHtmlElement("div", new HtmlParserSearchOptions(HtmlParserWhatGet.GetOnlyContent)).Content);
    }
}
