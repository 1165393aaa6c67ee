/*
 * Builds redirect chains for pages that answered 301, 302, 307 or 308, in two near-identical
 * overloads: one over a ProjectModel and one over a WebScannerModel. For each such page, the chain
 * is followed through RedirectDictionary from hop to hop via Location. The walk stops when no
 * record exists or a Path repeats. The finished chain becomes one array shared by every result row
 * for that page, one row per original URL, with the last hop exposed as EndPoint.
 */
using System.Collections.Specialized;
using WebCrawler.Extensions;
using WebCrawler.Models;
using WebCrawler.Models.MainWindow;
using WebCrawler.Models.Project;
using WebCrawler.Models.WebScanner;

namespace WebCrawler.Tools;

public static class TreeRedirectBuilder
{
    // --- Публичные методы ---

// 1. Для глобального проекта
    public static PageRedirectModel[] BuildTreeRedirects(this ProjectModel project, SettingModel settings)
    {
        // Null signals that the project has no redirect or URL data, while a project with no
        // redirect pages gets an empty array.
        if (project?.RedirectDictionary == null || project.RedirectDictionary.Count <= 0 || project.UrlDictionary == null || project.UrlDictionary.Count <= 0) return null;
        
        List<PageRedirectModel> result = [];
        
        ProjectPageModel[] redirectPagesArray = project.Pages?.Where(x => x.StatusCode is 301 or 302 or 307 or 308).ToArray();
        if (redirectPagesArray is { Length: > 0 })
        {
            // Relative page addresses are resolved against the configured site URL so the first
            // lookup uses an absolute address.
            Uri uri = new Uri(settings.Website.Url);
            foreach (var redirectItem in redirectPagesArray)
            {
                OrderedDictionary pathwayFromBegin = [];
                
                // Преобразуем относительный адрес, если не передан полный
                var urlCurrent = redirectItem.UrlNormalized;
                if(!redirectItem.UrlNormalized.StartsWith("http"))
                    urlCurrent = new Uri(uri, redirectItem.UrlNormalized).GetCustomAbsolutePath();
                
                // Hops are keyed by Path in an OrderedDictionary, and a repeated Path ends the
                // walk. Example: A redirects to B and B back to A; this gives the chain [A, B],
                // because the second visit to A stops the loop.
                while (urlCurrent != null)
                {
                    // Отфильтровываем, что бы не быть зацикленным
                    if (!project.RedirectDictionary.TryGetValue(urlCurrent, out var responseRedirectItemModel) || pathwayFromBegin.Contains(responseRedirectItemModel.Path))
                    {
                        break; // Прерываем, если редиректа больше нет или обнаружено зацикливание
                    }

                    pathwayFromBegin.Add(responseRedirectItemModel.Path, responseRedirectItemModel);
                    urlCurrent = responseRedirectItemModel.Location;
                }

                // An empty chain would make the EndPoint index fail, so a placeholder hop keyed
                // UNKNOWN is inserted.
                if (pathwayFromBegin.Count == 0)
                {
                    pathwayFromBegin.Add("UNKNOWN", new ProjectRedirectItemModel
                    {
                        Path = "Не удалось построить путь",
                        Location = null,
                        StatusCode = 0,
                        ResponseTime = 0
                    });
                }
                
                // Создаем статичный массив, что бы не созать ни копии, ни концентрации данных в памяти
                var pathway = new ProjectRedirectItemModel[pathwayFromBegin.Count]; 

                // Перенос
                for (var i = 0; i < pathwayFromBegin.Count; i++)
                    pathway[i] = (ProjectRedirectItemModel)pathwayFromBegin[i];

                // Создаем ссылки на конечные пути, для каждого оригинального URL свой
                foreach (var urlId in redirectItem.UrlOriginalIdArray)
                {
                    // Original URL ids missing from UrlDictionary are skipped, so a page can yield
                    // fewer rows than it has ids.
                    if (!project.UrlDictionary.TryGetValue(urlId, out var urlModel)) continue;
                    // Every row for this page references the same pathway array. Rel is nofollow
                    // only when the linking URL was marked NoFollow.
                    var pageRedirectModel = new PageRedirectModel
                    {
                        Id = redirectItem.Id,
                        UrlId = urlModel.Id,
                        UrlOriginal = urlModel.Path,

                        StatusCode = redirectItem.StatusCode,
                        Rel = urlModel.NoFollow ? "nofollow" : null,

                        Pathway = pathway,
                        EndPoint = pathway[pathway.Length - 1],
                        
                        WhoProhibitsIndexing = redirectItem.WhoProhibitsIndexing
                    };
                    result.Add(pageRedirectModel);
                }
            }
        }

        // When Pages is null or holds no redirects, the list stays empty and an empty array is
        // returned.
        return result.ToArray();
    }

    // 2. Для веб-сканера
    public static WebScannerRedirectTreeItemModel[] BuildTreeRedirects(this WebScannerModel project,
        SettingModel settings)
    {
        // Any exception while building is caught and returned as null, the same value used for
        // missing input.
        try
        {
            if (project?.RedirectDictionary == null || project.RedirectDictionary.Count <= 0 || project.UrlStorage == null || project.UrlStorage.Count <= 0) return null;

            List<WebScannerRedirectTreeItemModel> result = [];
            WebScannerPageModel[] redirectPagesArray =
                project.Pages?.Where(x => x.StatusCode is 301 or 302 or 307 or 308).ToArray();

            if (redirectPagesArray is { Length: > 0 })
            {
                Uri uri = new Uri(settings.Website.Url);
                foreach (var redirectItem in redirectPagesArray)
                {
                    OrderedDictionary pathwayFromBegin = [];

                    // Преобразуем относительный адрес, если не передан полный
                    var urlCurrent = redirectItem.UrlNormalized;
                    if (!redirectItem.UrlNormalized.StartsWith("http"))
                        urlCurrent = new Uri(uri, redirectItem.UrlNormalized).GetCustomAbsolutePath();

                    while (urlCurrent != null)
                    {
                        // Отфильтровываем, что бы не быть зацикленным
                        if (!project.RedirectDictionary
                                .TryGetValue(urlCurrent, out var responseRedirectItemModel))
                        {
                            break; // Прерываем, если редиректа больше нет или обнаружено зацикливание
                        }
                        // Same cycle guard as the project overload, split into two checks.
                        if (pathwayFromBegin.Contains(responseRedirectItemModel.Path))
                        {
	                        break;
                        }

                        pathwayFromBegin.Add(responseRedirectItemModel.Path, responseRedirectItemModel);
                        urlCurrent = responseRedirectItemModel.Location;
                    }

                    // Если не смогли пути построить
                    if (pathwayFromBegin.Count == 0)
                    {
                        pathwayFromBegin.Add("UNKNOWN", new WebScannerRedirectItemModel
                        {
                            Path = "Не удалось построить путь",
                            Location = null,
                            StatusCode = 0,
                            ResponseTime = 0
                        });
                    }

                    // Создаем статичный массив, что бы не созать ни копии, ни концентрации данных в памяти
                    var pathway = new WebScannerRedirectItemModel[pathwayFromBegin.Count];

                    // Перенос
                    for (var i = 0; i < pathwayFromBegin.Count; i++)
                        pathway[i] = (WebScannerRedirectItemModel)pathwayFromBegin[i];

                    // Создаем ссылки на конечные пути, для каждого оригинального URL свой
                    result.AddRange(redirectItem.UrlOriginals.Keys.Select(urlId => new WebScannerRedirectTreeItemModel
                    {
                        Id = redirectItem.Id, UrlId = urlId, StatusCode = redirectItem.StatusCode, Pathway = pathway,
                        EndPoint = pathway[^1]
                    }));
                }
            }

            // Unlike the project overload, rows come from every UrlOriginals key with no lookup
            // and carry no Rel or indexing data.
            return result.ToArray();
        }
        catch (Exception)
        {
        }

        return null;
    }
    
}
