/*
 * A link address with its nofollow flag; the Id is set by the caller.
 */
namespace WC.Data.Entities
{
    public class Url
    {
        public int Id { get; set; }
        public string Path { get; set; }
        public bool IsNoFollow { get; set; }
    }
}
