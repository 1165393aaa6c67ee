/*
 * One redirect response, keyed by its Path string, with an optional Location.
 */
namespace WC.Data.Entities
{
    public class Redirect
    {
        public string Path { get; set; }
        public string? Location { get; set; }
        public int StatusCode { get; set; }
        public long ResponseTime { get; set; }
    }
}
