namespace WebCrawler.Models.WebScanner
{
    /// <summary>
    /// Тип ошибки для OpenGraph URL
    /// </summary>
    public enum WebScannerOpenGraphUrlErrorEnum
    {
        /// <summary>
        /// Проблема при проверке ссылки изображении на синтаксис
        /// </summary>
        Syntax = 0,

        /// <summary>
        /// Указана неабсолютная ссылка
        /// </summary>
        NotAbsolute = 1,

        /// <summary>
        /// В OG указана ссылка на другой ресурс
        /// </summary>
        AnotherResource = 2,

        /// <summary>
        /// Исходный сервер вернул 404
        /// </summary>
        NotFound = 3,

        /// <summary>
        /// Исходный сервер вернул 3xx, получить окончательный адрес не удалось
        /// </summary>
        Redirect = 4,

        /// <summary>
        /// URL страницы не является URL сайта или не начинается с HTTPS
        /// </summary>
        NotPage = 5,

        /// <summary>
        /// URL не является HTTPS
        /// </summary>
        NotHttps = 6
    }
}
