namespace WebCrawler.Models
{
    /// <summary>
    /// Тип сообщения о проблеме
    /// </summary>
    public enum ContentAlertMessageType
    {
        /// <summary>
        /// Прочее
        /// </summary>
        Another,
        /// <summary>
        /// Ошибка
        /// </summary>
        Error,
        /// <summary>
        /// Предупреждение
        /// </summary>
        Warning,
        /// <summary>
        /// Рекомендация
        /// </summary>
        Recommendation,
        /// <summary>
        /// Проблема с OpenGraph
        /// </summary>
        OpenGraph,
        /// <summary>
        /// Глобальная
        /// </summary>
        Global = 10,
    }
}
