/*
 * Fetches a keyed content record from the server and deserializes the JSON text it carries into
 * the requested type. The reply is parsed twice: first as a ResponseModel envelope around a
 * GlobalContentModel, then the inner Content string as T.
 */
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Updater.Models;

namespace Updater.Services;

public class ApiService
{
    private readonly HttpClient _httpClient;

    private readonly JsonSerializerOptions _jsonSerializerOptions;

    public ApiService(IHttpClientFactory httpClientFactory, JsonSerializerOptions jsonSerializerOptions)
    {
        _httpClient = httpClientFactory.CreateClient("HttpClient");
        _jsonSerializerOptions = jsonSerializerOptions;
    }

    public async Task<T> GetGlobalContentByKey<T>(string key)
    {
        var attempts = 0;
        // Up to three attempts, but only a thrown exception leads to a retry. Any non-200 status
        // breaks out at once, and either kind of failure ends as default(T).
        while (attempts < 3)
        {
           try
           {
              using (var res = await _httpClient.GetAsync("https://api.crawler-site.example/GlobalContent/GetByKey/"+key))
              {
                  if(res.StatusCode == System.Net.HttpStatusCode.OK)
                  {
                    var response = JsonSerializer.Deserialize<ResponseModel<GlobalContentModel>>(await res.Content.ReadAsStringAsync(), _jsonSerializerOptions);
                    if(response != null && response.Data != null)
                    {
                        // Carriage returns and line feeds are removed before parsing. A null
                        // Content throws here and counts as a failed attempt.
                        response.Data.Content = response.Data.Content.Replace("\r", string.Empty).Replace("\n", string.Empty);
                        return JsonSerializer.Deserialize<T>(response.Data.Content, _jsonSerializerOptions);
                    }
                    else 
                    {
                        return default(T);
                    }
                  }
                  else 
                  {
                    break;
                  }

              }
           }
           catch (System.Exception)
           {
           }

           attempts++;
        }

        return default(T);
    }
}
