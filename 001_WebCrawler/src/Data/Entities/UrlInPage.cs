/*
 * Joins a page Id to a URL Id; each pair is the key, so it is stored once.
 */
namespace WC.Data.Entities
{
    public class UrlInPage
    {
        public int PageId { get; set; }
        public int UrlId { get; set; }
    }
}
