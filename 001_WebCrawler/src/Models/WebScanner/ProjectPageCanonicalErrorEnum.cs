namespace WebCrawler.Models.WebScanner
{
    /// <summary>
    /// Типы ошибки для атрибута canonical
    /// </summary>
    public enum ProjectPageCanonicalErrorEnum
    {
        /// <summary>
        /// Указано 2 и более canonical
        /// </summary>
        TooMuch = 1,

        /// <summary>
        /// Не является абсолютным
        /// </summary>
        NotAbsolute = 10,

        /// <summary>
        /// Ссылка канонической страницы указывает на другой ресурс
        /// </summary>
        AnotherResource = 20,

        /// <summary>
        /// Canonical указывает на страницу с GET запросом
        /// </summary>
        ContainsRequestParameters = 30,

        /// <summary>
        /// Canonical указывает на страницу с хэшом
        /// </summary>
        ContainsHash = 40
    }
}
