namespace WebCrawler.Models
{
    /// <summary>
    /// HTTP-статус ответа лицензирования
    /// </summary>
    public enum LicenseResponseStatus
    {
        /// <summary>
        /// Успешный код запроса
        /// </summary>
        Success = 200,
        /// <summary>
        /// Неверно указаны данные для лицензирования
        /// </summary>
        InvalidLicenseKey = 400,
        /// <summary>
        /// Лицензионный ключ уже привязан к другому устройству
        /// </summary>
        LicenseAttachedAnotherDevice = 410,
        /// <summary>
        /// Срок действия ключа лицензионного закончился
        /// </summary>
        LicenseExpired = 420,
        /// <summary>
        /// Внутренняя ошибка сервера (самомый распространный код запроса)
        /// </summary>
        UnknownError = 500
    }
}
