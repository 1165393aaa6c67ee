using System;

namespace WebCrawler.Models
{
    /// <summary>
    /// Тип поиска по проекту
    /// </summary>
    [Flags]
    public enum SettingSearchType
    {
        /// <summary>
        /// Везде
        /// </summary>
        Everywhere = 0x00,
        
        /// <summary>
        /// Только в тексте
        /// </summary>
        OnlyText = 0x01
    }
}
