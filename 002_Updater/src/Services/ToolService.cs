/*
 * Helper operations for the updater: reading version numbers, a name-resolution check, opening a
 * URL, downloading a file with retries, and running a hidden cmd command. File and version
 * failures surface as exceptions with localized messages, and network failures as false results.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace Updater.Services;

public class ToolService
{
    private readonly HttpClient _httpClient;

    private readonly JsonSerializerOptions _jsonSerializerOptions;

    public ToolService(IHttpClientFactory httpClientFactory, JsonSerializerOptions jsonSerializerOptions)
    {
        _httpClient = httpClientFactory.CreateClient("HttpClient");
        _jsonSerializerOptions = jsonSerializerOptions;
    }

    public Version GetVersion(){
        try
        {
            return Version.Parse(Assembly.GetExecutingAssembly().GetName().Version?.ToString(2));
        }
        catch(Exception)
        {
            throw new Exception("Не удалось установить версию файла");
        }
    }

    public Version GetVersion(string path){
        if(!File.Exists(path)){
          throw new Exception("Файл не найден - " + path);
        }
        
        try
        {
            return Version.Parse(FileVersionInfo.GetVersionInfo(path).FileVersion);
        }
        catch(Exception)
        {
            throw new Exception("Не удалось установить версию файла");
        }
    }

    public bool IsInternetAvailable(){
      try
      {
          // Only a DNS lookup of the server's host name: success means the name resolved, not that
          // the server answers. Any exception counts as unavailable.
          Dns.GetHostEntry("crawler-site.example");
          return true;
      }
      catch (Exception)
      {

      }

      return false;
    }

    public async void OpenUrlInBrowser(string url) {
        try
        {
            // An exception from Process.Start inside the task is rethrown by the await and
            // reported below in a message box.
            await Task.Run(() => {
              Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            });
          }
        catch (Exception)
        {
            MessageBox.Show("Не удалось открыть веб сайт", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    public async Task<bool> Download(string url, string destination){

        var attempts = 0;
        // Any non-200 status, including a redirect the client does not follow, falls through to
        // another attempt; ApiService instead stops at the first bad status.
        while (attempts < 3)
        {
           try 
           {
                using (var res = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    if(res.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        try
                        {
                          // The first request only checks the status; the body comes from a second
                          // GET. A failure while streaming it returns false without retrying, and
                          // FileMode.Create overwrites an existing file.
                          using (var streamToReadFrom = await _httpClient.GetStreamAsync(url))
                          using (var streamToWriteTo = new FileStream(destination, FileMode.Create))
                          {
                            await streamToReadFrom.CopyToAsync(streamToWriteTo);
                          }
                        }
                        catch (Exception)
                        {
                          return false;
                        }
                        
                        return true;
                    }
                }
           }
           catch(Exception)
           {
           }

           attempts++;
        }
        
        return false;
    }
     
     /// <summary>
     /// Starts cmd /c with a hidden window and returns the running process without waiting; each
     /// caller decides whether to await its exit.
     /// </summary>
     public Process Cmd(string line){
        var process = new Process {
                StartInfo = new ProcessStartInfo {
                    FileName = "cmd",
                    Arguments = "/c " + line,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };
        process.Start();
        return process;
      }
}
