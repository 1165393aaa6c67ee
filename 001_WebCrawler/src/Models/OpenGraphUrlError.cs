namespace WebCrawler.Models
{
    /// <summary>
    /// Тип ошибки для OpenGraph URL
    /// </summary>
    public enum OpenGraphUrlError
    {
        /// <summary>
        /// Проблема при проверке ссылки изображении на синтаксис
        /// </summary>
        Syntax = 0,

        /// <summary>
        /// Не является HTTPS
        /// </summary>
        NotHttps = 1
    }
}
