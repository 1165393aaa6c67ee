/*
 * Tells HtmlParser what to extract and how many elements to return; a MaxCount of zero, the
 * default, means no limit.
 */
namespace Tools.Models;

public class HtmlParserSearchOptions
{
    public HtmlParserWhatGet? WhatGet { get; set; }
    public int MaxCount { get; set; }
    public HtmlParserSearchOptions() { }
    public HtmlParserSearchOptions(HtmlParserWhatGet whatGet)
    {
        WhatGet = whatGet;
    }
    public HtmlParserSearchOptions(HtmlParserWhatGet whatGet, int maxCount)
    {
        WhatGet = whatGet;
        MaxCount = maxCount;
    }
}
