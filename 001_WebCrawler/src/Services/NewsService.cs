/*
 * Fetches the news items for the main page from a remote API, using the named HttpClient and the
 * injected JSON options.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using WebCrawler.Models;

namespace WebCrawler.Services
{
    public class NewsService
    {
        private readonly IHttpClientFactory _httpClientFactory;

        private readonly JsonSerializerOptions _jsonSerializerOptions;

        public NewsService(IHttpClientFactory httpClientFactory, JsonSerializerOptions jsonSerializerOptions)
        {
            _httpClientFactory = httpClientFactory;
            _jsonSerializerOptions = jsonSerializerOptions;
        }

        public async Task<NewsItemModel[]> GetNewsList()
        {
            try
            {
                // Any failure, such as no connection or bad JSON, returns null, as does a response
                // whose body is null, so callers must handle null.
                using (var client = _httpClientFactory.CreateClient("HttpClientSystem"))
                {
                    var news = await client.GetFromJsonAsync<NewsModel>("https://api.vendor.example/News/GetNewsForMainPage", _jsonSerializerOptions);
                    return news?.Data!;
                }
            }
            catch (Exception)
            {
                // No connection
            }
            return null!;
        }
    }
}
