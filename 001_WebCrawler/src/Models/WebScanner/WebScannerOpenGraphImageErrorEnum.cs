namespace WebCrawler.Models.WebScanner
{
    /// <summary>
    /// Типы ошибок построения ссылки на изображения в OpenGraph
    /// </summary>
    public enum WebScannerOpenGraphImageErrorEnum
    {
        /// <summary>
        /// Указана неабсолютная ссылка на изображение
        /// </summary>
        NotAbsolute = 10,

        /// <summary>
        /// Изображение не лежит в корне сайта или без исплользованния протокола HTTPS
        /// </summary>
        NotPage = 20,

        /// <summary>
        /// Не используется протокол HTTPS
        /// </summary>
        NotHttps = 30
    }
}
