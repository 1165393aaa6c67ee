/*
 * One fetched URL with its response data (status, type, size, last-modified time, timings, attempt
 * count and error), plus three separate flags for robots.txt, X-Robots-Tag and meta robots
 * forbidding indexing. The Id is set by the caller, not generated.
 */
namespace WC.Data.Entities
{
    public class Page
    {
        public int Id { get; set; }
        public string? Url { get; set; }
        public string? ContentType { get; set; }
        public long? ContentLength { get; set; }
        public DateTimeOffset? LastModified { get; set; }
        public bool IsInternal { get; set; }
        public bool IsMetaTagProhibitsIndexing { get; set; }
        public bool IsXRobotsTagProhibitsIndexing { get; set; }
        public bool IsFileRobotsProhibitsIndexing { get; set; }
        public int StatusCode { get; set; }
        public long ResponseTime { get; set; }
        public long? DownloadTime { get; set; }
        public int Attempts { get; set; }
        public string? Error { get; set; }
    }
}
