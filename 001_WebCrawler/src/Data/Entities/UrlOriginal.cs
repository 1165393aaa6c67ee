/*
 * Joins a page Id to an original URL Id; each pair is the key, so it is stored once.
 */
namespace WC.Data.Entities
{
    public class UrlOriginal
    {
        public int PageId { get; set; }
        public int UrlId { get; set; }
    }
}
