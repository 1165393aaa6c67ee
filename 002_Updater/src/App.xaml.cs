/*
 * Startup points the working directory at the executable's folder before building the service
 * container, so the view model, which reads Environment.CurrentDirectory, finds both executables
 * and its temp folder there. On exit the container is disposed.
 */
using System;                       
using System.IO;                    
using System.Security.Cryptography.X509Certificates;                
using System.Text.Encodings.Web;    
using System.Text.Json;             
using System.Text.Unicode;          
using System.Windows;
using Updater.ViewModels;
using Updater.Services;
using Updater.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Net.Security;

namespace Updater;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);

        ViewModelLocator.Init();
        
        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e){
        ViewModelLocator.Dispose();

        base.OnExit(e);
    }
}
