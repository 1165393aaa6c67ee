namespace WebCrawler.Helpers
{
    /// <summary>
    /// Состояние сканера; Stopped is zero, so any value above it means the scanner is running.
    /// </summary>
    public enum ScannerStateStatus
    {
        Stopped = 0,
        Started = 1,
        Stopping = 2
    }
}
