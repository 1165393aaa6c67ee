/*
 * Selected parts of one page's content, keyed by page Id; CanonicalTargetPageId is an optional
 * page Id for the canonical URL.
 */
namespace WC.Data.Entities
{
    public class ContentSelective
    {
        public int PageId { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public string? H1 { get; set; }
        public string? Text { get; set; }
        public string? CanonicalUrl { get; set; }
        public int? CanonicalTargetPageId { get; set; }
    }
}
