/*
 * Drives the update run shown in the main window. The constructor reads the file versions of this
 * updater and of the target executable, then starts Run on a thread-pool task. Run checks that the
 * server name resolves, updates the updater, then the target, and finally launches the target.
 * Progress goes through AddLog into a private list keyed by row Id, and a polling loop copies new
 * rows into the bound ProgressLog.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;
using Updater.Helpers;
using Updater.Models;
using Updater.Services;

namespace Updater.ViewModels;

public class MainWindowViewModel : ObservableObject
{
    /// <summary>
    /// Append-only backing list written under _progressLogLocker. ProgressLog mirrors its first
    /// Count entries, which works only because rows are never removed or reordered.
    /// </summary>
    private List<LogModel> _progressLog = new List<LogModel>();

    public ObservableCollection<LogModel> ProgressLog {get;set;} = new ObservableCollection<LogModel>();
    
    private object _progressLogLocker = new object();

    private readonly HttpClient _httpClient;

    private readonly ApiService _apiService;
    private readonly ToolService _toolService;

    private readonly Version _currentVersion;
    private readonly string _currentFileName;
  
    private readonly Version _targetVersion;
    private readonly string _targetFileName;

    private readonly string _currentDirectory;

    public MainWindowViewModel(IHttpClientFactory httpClientFactory, ApiService apiService, ToolService toolService)
    {
        _apiService = apiService;
        _toolService = toolService;
       
        _httpClient = httpClientFactory.CreateClient("HttpClient");

        try
        {
            _currentDirectory = Environment.CurrentDirectory;
            //app
   
            _currentFileName = AppDomain.CurrentDomain.FriendlyName;
            // If either executable is missing, GetVersion throws, the catch below logs the error,
            // and Run never starts.
            _currentVersion = _toolService.GetVersion(Path.Combine(_currentDirectory, _currentFileName + ".exe"));

            //target
            _targetFileName = "FriendlySpider";
            _targetVersion = _toolService.GetVersion(Path.Combine(_currentDirectory, _targetFileName + ".exe"));       

            // Fire-and-forget: the constructor returns at once, and Run catches its own
            // exceptions.
            Task.Run(async () =>
            {
                 await Run();
            });
        }
        catch (Exception ex)
        {
              // Row 1000 shows the startup error; the observer started below still runs, so the
              // message appears.
              AddLog(1000, ex.Message, LogType.Error);
        }
        
        ProgressLogObserver();
    }

    /// <summary>
    /// The updater is updated first because a successful self-update ends this process and starts
    /// the updater again, and that new run then reaches the target step. The target is launched
    /// even when the checks or downloads fail.
    /// </summary>
    private async Task Run(){

        try
        {
            AddLog(1, "Проверка доступности сервера...", LogType.Warning);
            if(_toolService.IsInternetAvailable()){
               AddLog(1, "Проверка доступности сервера... Все работает!", LogType.Info);

               await CheckAndInstallNewVersionCurrentApp();
               await CheckAndInstallNewVersionTargetApp();
            }
            else {
               AddLog(1, "Проверка доступности сервера... Ошибка!", LogType.Error);
            }
        }
        catch (Exception)
        {    
        }
      
        AddLog(112, string.Empty, LogType.Info);
        AddLog(113, "Запускаю...", LogType.Info);

        // The one-second pause gives the 100 ms observer several ticks to copy the final rows into
        // ProgressLog before the command ends this process.
        await Task.Delay(1000);
        // taskkill without /t ends only processes with this image name, so the cmd process
        // survives. Because of &&, it starts the target only if the kill succeeded.
        _toolService.Cmd($"taskkill /f /im \"{_currentFileName}.exe\" && \"{_targetFileName}.exe\"");

    }
  #region currentApp


    /// <summary>
    /// Compares the first catalog entry with this updater's file version. If the entry is newer, it
    /// downloads the entry's files into a fresh temp folder and hands over to a cmd chain that
    /// replaces and restarts the updater. A null catalog leaves only row 10's checking message; an
    /// empty Items array throws in First and ends at row 80.
    /// </summary>
    private async Task CheckAndInstallNewVersionCurrentApp(){
        AddLog(10, "Проверка наличия новой версии программы загрузки обновлений...", LogType.Warning);
        try
        {
            var versions =  await _apiService.GetGlobalContentByKey<VersionInfoModel>("APP_UPDATER_VERSIONS");
            if(versions != null){
                
               var version = versions.Items.First();
               if(Version.Parse(version.Version) > _currentVersion){
                 
                    AddLog(10, "Проверка наличия новой версии программы загрузки обновлений... Найдена новая версия " + version.Version, LogType.Info);
                    AddLog(11, string.Empty, LogType.Info);
                    AddLog(30, "Загружаю...", LogType.Warning);                                     
                  
                    // Dots become dashes in the URL path, so version 1.6 is fetched from
                    // {Url}/1-6/{fileName}.
                    var versionForUrl = version.Version.Replace('.', '-');

                    // The temp folder is shared with the target update and wiped first, so no
                    // leftover files from an earlier run get copied.
                    var tempDirectory = new DirectoryInfo(Path.Combine(_currentDirectory, "temp"));
                    if(tempDirectory.Exists) {
                        tempDirectory.Delete(true);
                    }

                    tempDirectory.Create();

                    int i = 1000;
                    var isError = false;

                    AddLog(31, "--------------------------------------------------------------------", LogType.Warning);

                    foreach (var fileName in version.Files)
                    {
                        // Each file takes row ++i and puts a separator at i+1. The next file's ++i
                        // lands on that separator row and overwrites it, so with two files the
                        // rows are 1001 file one, 1002 file two, 1003 separator, and one separator
                        // always trails the last file.
                        AddLog(++i, fileName +"...", LogType.Warning);
                        AddLog(i+1, "--------------------------------------------------------------------", LogType.Warning);

                        // A name that resolves outside the temp folder yields null and is treated
                        // as a failed download, which stops the loop.
                        var destination = GetPathInside(tempDirectory, fileName);
                        if(destination != null && await _toolService.Download($"{versions.Url}/{versionForUrl}/{fileName}" ,
                                                    destination))
                        {
                         AddLog(i, fileName + $"... Загружено!", LogType.Info);
                        }
                        else 
                        {
                         AddLog(i, fileName + $"... Ошибка!", LogType.Error);
                         isError = true;
                         break;
                        }

                    }

                    // On failure the two separator rows are recoloured as errors and the method
                    // returns without replacing anything; Run then continues with the target.
                    if(isError){
                      AddLog(30, "Загружаю... Ошибка!", LogType.Error);

                      AddLog(31, "--------------------------------------------------------------------", LogType.Error);
                      AddLog(i+1, "--------------------------------------------------------------------", LogType.Error);

                      AddLog(40, "Не удалось корректно загрузить новую версию программы обновлений (это не страшно)", LogType.Error);
                      return;
                    }
                    else 
                    {
                      AddLog(30, "Загружаю... Готово!", LogType.Info);

                      AddLog(31, "--------------------------------------------------------------------", LogType.Info);
                      AddLog(i+1, "--------------------------------------------------------------------", LogType.Info);

                      AddLog(40, "Обновление успешно загружено :))", LogType.Info);

                      AddLog(41, string.Empty, LogType.Info);

                      // Counts from 5 down to 0 inclusive, rewriting row 50 once a second, so
                      // about six seconds pass before the restart.
                      var waitReload = 5;
                      while (waitReload >= 0)
                      {
                        await Task.Delay(1000);
                        AddLog(50, $"Перезагрузка программы через: [ {waitReload} ]", LogType.Warning);
                        waitReload--;
                      }
                     
                      // The chain kills this process, waits, copies the temp files over the
                      // working directory, deletes temp, waits again and starts the updater anew.
                      // Each step runs only if the previous one succeeded.
                      _toolService.Cmd($"taskkill /f /im \"{_currentFileName}.exe\" && timeout /t 1 && xcopy \"{tempDirectory.FullName}\" \"{_currentDirectory}\" /y && rmdir /s /q \"{tempDirectory.FullName}\" && timeout /t 1 && \"{_currentFileName}.exe\"");
                      // Holds this method for a minute while the command ends the process; if the
                      // process is still alive after that, Run goes on to the target update.
                      await Task.Delay(60000);
                    }

                    return;
               }
               else 
               {
 	              AddLog(10, "Проверка наличия новой версии программы загрузки обновлений... Используется последняя версия!", LogType.Info);
               }
            }
        }
        catch (Exception)
        {
           AddLog(80, "Опаньки... Что-то пошло не так!", LogType.Error);
        }
    }

  #endregion

  #region targetApp
     /// <summary>
     /// Same flow as the updater's own check, on its own range of row ids (110 onward, with files
     /// from 5001). After a successful download, the files are copied into place directly and the
     /// method waits for the copy to finish.
     /// </summary>
     private async Task CheckAndInstallNewVersionTargetApp(){
        AddLog(110, "Проверка наличия новой версии FriendlySpider...", LogType.Warning);
        try
        {
            var versions =  await _apiService.GetGlobalContentByKey<VersionInfoModel>("APP_FRIENDLYSPIDER_VERSIONS");
            if(versions != null){
                
               var version = versions.Items.First();
               if(Version.Parse(version.Version) > _targetVersion){
                 
                    AddLog(110, "Проверка наличия новой версии FriendlySpider... Найдена новая версия " + version.Version, LogType.Info);
                    AddLog(111, string.Empty, LogType.Info);
                    AddLog(130, "Загружаю...", LogType.Warning);                                     
                  
                    var versionForUrl = version.Version.Replace('.', '-');

                    var tempDirectory = new DirectoryInfo(Path.Combine(_currentDirectory, "temp"));
                    if(tempDirectory.Exists) {
                        tempDirectory.Delete(true);
                    }

                    tempDirectory.Create();

                    int i = 5000;
                    var isError = false;

                    AddLog(131, "--------------------------------------------------------------------", LogType.Warning);

                    foreach (var fileName in version.Files)
                    {
                        AddLog(++i, fileName +"...", LogType.Warning);
                        AddLog(i+1, "--------------------------------------------------------------------", LogType.Warning);

                        var destination = GetPathInside(tempDirectory, fileName);
                        if(destination != null && await _toolService.Download($"{versions.Url}/{versionForUrl}/{fileName}" ,
                                                    destination))
                        {
                         AddLog(i, fileName + $"... Загружено!", LogType.Info);
                        }
                        else 
                        {
                         AddLog(i, fileName + $"... Ошибка!", LogType.Error);
                         isError = true;
                         break;
                        }

                    }

                    if(isError){
                      AddLog(130, "Загружаю... Ошибка!", LogType.Error);

                      AddLog(131, "--------------------------------------------------------------------", LogType.Error);
                      AddLog(i+1, "--------------------------------------------------------------------", LogType.Error);

                      AddLog(140, "Не удалось корректно загрузить новую версию (может следующий раз повезет больше)", LogType.Error);
                      return;
                    }
                    else 
                    {
                      AddLog(130, "Загружаю... Готово!", LogType.Info);

                      AddLog(131, "--------------------------------------------------------------------", LogType.Info);
                      AddLog(i+1, "--------------------------------------------------------------------", LogType.Info);

                      AddLog(140, "Обновление успешно загружено :))", LogType.Info);

                      // Waiting for the exit matters because Run's launch command must not start
                      // the target before xcopy has replaced its files.
                      await _toolService.Cmd($"xcopy \"{tempDirectory.FullName}\" \"{_currentDirectory}\" /y && rmdir /s /q \"{tempDirectory.FullName}\"").WaitForExitAsync();
                    }

                    return;
               }
               else 
               {
 	              AddLog(110, "Проверка наличия новой версии FriendlySpider... Используется последняя версия!", LogType.Info);
               }
            }
        }
        catch (Exception)
        {
           AddLog(180, "Опаньки... Что-то пошло не так!", LogType.Error);
        }
    }
  #endregion

  #region Commands
    /// <summary>
    /// A new DelegateCommand is built on each read; with no predicate, it is always enabled.
    /// </summary>
    public ICommand GoToSiteCommand
    {
          get {
            return new DelegateCommand(x => {
                _toolService.OpenUrlInBrowser("https://www.crawler-site.example");          
            });
          }
    }
   
   /// <summary>
   /// Polls every 100 ms without end and appends any rows that ProgressLog lacks. Rows already
   /// copied need no further copying, since both lists hold the same LogModel instances.
   /// </summary>
   private async void ProgressLogObserver(){
     while(true){
        await Task.Delay(100);
        lock(_progressLogLocker){
            if(ProgressLog.Count < _progressLog.Count)
            {
              var newItems = _progressLog.Skip(ProgressLog.Count);

              foreach (var item in newItems)
              {
                  ProgressLog.Add(item);
              }
            }
        }
     }
   }

   /// <summary>
   /// Upsert by id: an existing row keeps its position and only its text and type change, which is
   /// how a "..." line later shows its result. A new id appends a row at the end.
   /// </summary>
   private void AddLog(int id, string message, LogType type)
   {
    lock(_progressLogLocker){
        var oldLine = _progressLog.FirstOrDefault(x => x.Id == id);
        if(oldLine != null)
        {
            oldLine.Message = message;
            oldLine.Type = type;
        }
        else
        {
            _progressLog.Add(new LogModel{ Id = id, Message = message, Type = type});
        }
     }
   }

   /// <summary>
   /// Resolves fileName against the folder and returns the full path only if it lies strictly
   /// inside the folder, otherwise null. With base C:\app\temp\, "lib\a.dll" gives
   /// C:\app\temp\lib\a.dll. "..\x.exe" resolves to C:\app\x.exe and an empty name to the folder
   /// itself, and both are rejected.
   /// </summary>
   private static string GetPathInside(DirectoryInfo baseDirectory, string fileName)
   {
    // The trailing separator stops a sibling folder such as C:\app\temp2 from passing the prefix
    // test.
    var basePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(baseDirectory.FullName)) + Path.DirectorySeparatorChar;
    var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
    if(fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
    {
        return fullPath;
    }
    return null;
   }
    #endregion
}
