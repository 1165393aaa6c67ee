/*
 * A robots.txt rule per page and user agent; the pair is the key.
 */
namespace WC.Data.Entities
{
    public class Robot
    {
        public int PageId { get; set; }
        public string Agent { get; set; }
        public string Rule { get; set; }
    }
}
