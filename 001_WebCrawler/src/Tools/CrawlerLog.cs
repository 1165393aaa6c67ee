using System.Collections.Generic;
using System.Linq;

namespace WebCrawler.Tools;

public class CrawlerLogModel
{
    public int Id { get; set; }
    public CrawlerLogType Type { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Process-wide log kept in memory; one entry per id, and an existing entry is overwritten.
/// </summary>
public static class CrawlerLog
{
    private static readonly List<CrawlerLogModel> _list = new();

    /// <summary>
    /// Установить новое сообщение
    /// </summary>
    /// <param name="id">ID лога</param>
    /// <param name="message">Текст послания</param>
    /// <param name="type">Сообщение, Ошибка, Предупреждение</param>
    public static void Set(int id, string message, CrawlerLogType? type = null)
    {
        // A repeated id replaces both message and type in place, so the entry keeps its place and
        // count.
        CrawlerLogModel el = _list.FirstOrDefault(x => x.Id == id);
        if (el != null)
        {
            el.Message = message;
            // A null type becomes the enum's zero value.
            el.Type = type.GetValueOrDefault();
            return;
        }

        _list.Add(new CrawlerLogModel
        {
            Id = id,
            Message = message,
            Type = type.GetValueOrDefault()
        });
    }

    /// <summary>
    /// Получить список сообщений
    /// </summary>
    /// <returns></returns>
    public static List<CrawlerLogModel> GetLogList() => _list.OrderBy(x => x.Id).ToList();

    /// <summary>
    /// Очистить сообщения
    /// </summary>
    public static void Clear() => _list.Clear();
}
