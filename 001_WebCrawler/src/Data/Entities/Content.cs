/*
 * Raw HTML of one page, keyed by the page Id, which the caller supplies.
 */
namespace WC.Data.Entities
{
    public class Content
    {
        public int PageId { get; set; }
        public string? HtmlRaw { get; set; }
    }
}
