using System.Diagnostics;
using System.Windows;
using WebCrawler.Tools;
using WebCrawler.ViewModels;
using WebCrawler.Views;

namespace WebCrawler;

public partial class App: System.Windows.Application
{
    
    protected override void OnStartup(StartupEventArgs e)
    {
        
        //load DI
        ViewModelLocator.Init();
        
        base.OnStartup(e);

        // СЕКЦИЯ ЗАПУСКА ПРИЛОЖЕНИЯ ОДИН РАЗ НЕ ДЛЯ ДВУХ ОДНОВРЕМЕННО ОТКРЫТЫХ ИНСТАНСОВ
        Process currentProcess = Process.GetCurrentProcess();
        var runningProcess = from process in Process.GetProcesses()
                             where process.ProcessName == currentProcess.ProcessName
                             select process;
        if (runningProcess.Count() > 1)
        {
            CustomMessageBox.Show("Нельзя запускать больше одного экземпляра приложения одновременно!", "", MessageBoxButton.OK, MessageBoxImage.Warning);
            Current.Shutdown();
        }
        // КОНЕЦ СЕКЦИИ ЗАПУСКА ПРИЛОЖЕНИЯ ОДИН РАЗ НЕ ДЛЯ ДВУХ ОДНОВРЕМЕННО ОТКРЫТЫХ ИНСТАНСОВ
    }

    protected override void  OnExit(ExitEventArgs e)
    {

        ViewModelLocator.Dispose();
        
        base.OnExit(e);
    }
    
}
