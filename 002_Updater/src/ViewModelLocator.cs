/*
 * Static service container built once at startup, which exposes the main view model to XAML
 * through an instance property. Init must run before that property is read, because the property
 * reads the static provider.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

using Microsoft.Extensions.DependencyInjection;

using Updater.ViewModels;
using Updater.Services;

namespace Updater;

public class ViewModelLocator
{
    static ServiceProvider _serviceProvider;

    public static void Init(){
        var serviceCollection = new ServiceCollection();
        
        // ApiService, ToolService and the view model all request this named client. Redirects are
        // not followed, so a 3xx reply reaches them as a non-200 status.
        serviceCollection
            .AddHttpClient("HttpClient")
            .ConfigureHttpClient(client => {
                client.DefaultRequestVersion = new Version(2,0);
            })
            .ConfigurePrimaryHttpMessageHandler(conf => new HttpClientHandler { 
                AllowAutoRedirect = false,
                AutomaticDecompression = System.Net.DecompressionMethods.All
            });

        serviceCollection.AddSingleton(sp => {
            // camelCase naming maps Data, Items and similar properties to "data" and "items";
            // Encoder and WriteIndented only shape JSON that is written.
            return new System.Text.Json.JsonSerializerOptions {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All),
                WriteIndented = true
            };
        });

        // A singleton, so every read of MainWindowViewModel returns the same instance, and its
        // update run starts only once, on first resolution.
        serviceCollection.AddSingleton<MainWindowViewModel>();    

        serviceCollection.AddSingleton<ApiService>();
        serviceCollection.AddSingleton<ToolService>();

        _serviceProvider = serviceCollection.BuildServiceProvider();
    }

    public static void Dispose(){
        try
        {
            // Exceptions are swallowed, including the NullReferenceException raised when Init
            // never ran.
            _serviceProvider.Dispose();
        }
        catch (System.Exception)
        {
        }
    }

    public MainWindowViewModel MainWindowViewModel => _serviceProvider.GetRequiredService<MainWindowViewModel>();
}
