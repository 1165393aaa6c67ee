using System;

namespace WebCrawler.Models;

/// <summary>
/// Тип типа файлов
/// </summary>
[Flags]
public enum SettingScannerCheckFile
{
    /// <summary>
    /// Изображение
    /// </summary>
    Image = 0x00,
    
    /// <summary>
    /// Файл стилей
    /// </summary>
    Css = 0x01,
    
    /// <summary>
    /// Сценарий
    /// </summary>
    JavaScript = 0x02
}
