namespace WebCrawler.Tools
{
    /// <summary>
    /// Тип сообщения краулера
    /// </summary>
    public enum CrawlerLogType
    {
        /// <summary>
        /// Информация
        /// </summary>
        Info,

        /// <summary>
        /// Предупреджение
        /// </summary>
        Warning,

        /// <summary>
        /// Ошибка
        /// </summary>
        Error
    }
}
