/*
 * Builds one dependency-injection container and hands out view models from it, so Init must run
 * before any property is read, and Dispose ends it. Services and the main window view model are
 * singletons shared by everything. The other window view models are transient, so each read of
 * their property gives a fresh instance. Two named HttpClient setups and one shared JSON options
 * object are registered too.
 */
using Microsoft.Extensions.DependencyInjection;
using WebCrawler.Services;
using WebCrawler.ViewModels;

namespace WebCrawler;

public class ViewModelLocator
{
    /// <summary>
    /// Static, so every locator instance reads the same container; it stays null until Init runs.
    /// </summary>
    static ServiceProvider _serviceProvider;

    public static void Init()
    {
        var serviceCollection = new ServiceCollection();

        // The crawler records 301/302/307/308 and Location itself, so this client must not follow
        // redirects; callers set Timeout and User-Agent per instance.
        serviceCollection
            .AddHttpClient("HttpClient-2")
            .ConfigurePrimaryHttpMessageHandler(conf => new HttpClientHandler
            {
                AllowAutoRedirect = false,
                AutomaticDecompression = System.Net.DecompressionMethods.All
            });

        // This client keeps the default of following redirects and only adds decompression.
        serviceCollection
            .AddHttpClient("HttpClientSystem")
            .ConfigurePrimaryHttpMessageHandler(conf => new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.All
            });

        // One options instance for all JSON: camelCase names, indented output, and non-ASCII text
        // such as Cyrillic left unescaped.
        serviceCollection.AddSingleton(sp => new System.Text.Json.JsonSerializerOptions
        {
            PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.All),
            WriteIndented = true
        });

        serviceCollection.AddSingleton<DataService>();
        serviceCollection.AddSingleton<SettingService>();
        serviceCollection.AddSingleton<RobotsService>();
        serviceCollection.AddSingleton<AlertService>();
        serviceCollection.AddSingleton<LicenseService>();
        serviceCollection.AddSingleton<ProjectService>();
        serviceCollection.AddSingleton<NewsService>();
        serviceCollection.AddSingleton<FeedbackService>();
        serviceCollection.AddSingleton<ExportService>();

        serviceCollection.AddSingleton<MainWindowViewModel>();
        // Transient: each read of the matching property below builds a new view model, while
        // MainWindowViewModel stays one shared instance.
        serviceCollection.AddTransient<IndexingWindowViewModel>();
        serviceCollection.AddTransient<SiteMapGeneratorWindowViewModel>();
        serviceCollection.AddTransient<GeneratorLLMSWindowViewModel>();
        serviceCollection.AddTransient<SearchWindowViewModel>();
        serviceCollection.AddTransient<AddNewProjectViewModel>();
        serviceCollection.AddTransient<LicenseViewModel>();

        _serviceProvider = serviceCollection.BuildServiceProvider();
    }

    public static void Dispose()
    {
        // Any exception from disposal is swallowed, including the null reference raised when Init
        // never ran.
        try
        {
            _serviceProvider.Dispose();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Each getter resolves from the container on every read, so a binding that reads a transient
    /// property twice gets two instances.
    /// </summary>
    public MainWindowViewModel MainWindowViewModel => _serviceProvider.GetRequiredService<MainWindowViewModel>();
    public IndexingWindowViewModel IndexingWindowViewModel => _serviceProvider.GetRequiredService<IndexingWindowViewModel>();
    public SiteMapGeneratorWindowViewModel SiteMapGeneratorWindowViewModel => _serviceProvider.GetRequiredService<SiteMapGeneratorWindowViewModel>();
    public GeneratorLLMSWindowViewModel GeneratorLLMSWindowViewModel => _serviceProvider.GetRequiredService<GeneratorLLMSWindowViewModel>();
    public SearchWindowViewModel SearchWindowViewModel => _serviceProvider.GetRequiredService<SearchWindowViewModel>();
    public AddNewProjectViewModel AddNewProjectViewModel => _serviceProvider.GetRequiredService<AddNewProjectViewModel>();
    public LicenseViewModel LicenseViewModel => _serviceProvider.GetRequiredService<LicenseViewModel>();
}
