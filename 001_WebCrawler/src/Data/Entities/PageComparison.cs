/*
 * Match percentage between two pages, keyed by the ordered pair PageId, TargetPageId.
 */
namespace WC.Data.Entities
{
    public class PageComparison
    {
        public int PageId { get; set; }
        public int TargetPageId { get; set; }
        public double MatchPercentage { get; set; }
    }
}
