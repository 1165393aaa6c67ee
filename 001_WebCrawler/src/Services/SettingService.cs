/*
 * Keeps the current project's SettingModel in memory and persists it. AddOrOpenIsNew either opens
 * an existing project by its URL or registers a new one in the application database, first
 * fetching a 16×16 PNG favicon, and then hands off to Load. Load finds the project, has
 * DataService initialise its database, and reads the single "Settings" row as JSON or seeds that
 * row from the URL. It then clamps the scanner task count. Save writes the Settings field back as
 * that same JSON row, so every method reads or replaces the one shared Settings instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using WC.Data;
using WC.Data.Entities;
using WC.Utils;
using WebCrawler.Annotations;
using WebCrawler.Models;
using Tools;
using Tools.Models;
using System.Text.Json.Serialization;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;

namespace WebCrawler.Services

{
    public class SettingService
    {
        /// <summary>
        /// Shared state: AddOrOpenIsNew and Load replace it as a whole, GetFavicon reads the site
        /// URL from it and Save serialises it as it stands, so a reference taken before a reload
        /// does not see the new object.
        /// </summary>
        public SettingModel Settings = new();
        public readonly DataService _DataService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly HtmlParser _htmlParser;
        private readonly JsonSerializerOptions _jsonSerializerOptions;

        public SettingService(DataService dataService, IHttpClientFactory httpClientFactory,
            JsonSerializerOptions jsonSerializerOptions)
        {
            _DataService = dataService;
            _httpClientFactory = httpClientFactory;
            this._jsonSerializerOptions = jsonSerializerOptions;
            _htmlParser = new HtmlParser();
        }

        /// <summary>
        /// Returns true only when a new project was created; opening an existing project, or any
        /// exception such as an invalid URL or a failed Load, yields false. Projects are matched by
        /// Name, which holds the full URL string passed in.
        /// </summary>
        public async Task<bool> AddOrOpenIsNew(string url)
        {
            try
            {
                // Parsed first, so a malformed URL throws before the database is touched.
                Uri myUri = new Uri(url);
                if (await _DataService.ApplicationDbContext.Projects.AnyAsync(x => x.Name == url))
                {
                    await Load(url);
                }
                else
                {
                    // Settings must be replaced before GetFavicon runs, because GetFavicon builds
                    // its requests from Settings.Website.Url. Domain here is the Authority, which
                    // keeps a port, e.g. "example.com:8080".
                    Settings = new SettingModel
                    {
                        Website =
                        {
                            Protocol = myUri.Scheme,
                            Domain = myUri.Authority,
                            Url = url
                        }
                    };

                    Project newProject = new()
                    {
                        Id = Guid.NewGuid(),
                        Name = url,
                        Icon = await GetFavicon()
                    };
                    await using var tran =
                        await _DataService.ApplicationDbContext.Database.BeginTransactionAsync(IsolationLevel
                            .ReadCommitted);
                    try
                    {
                        await _DataService.ApplicationDbContext.Projects.AddAsync(newProject);
                        await _DataService.ApplicationDbContext.SaveChangesAsync();
                        await tran.CommitAsync();
                    }
                    catch (Exception e)
                    {
                        // A failed insert is rolled back and rethrown, so no project database is
                        // made for a project that was not saved.
                        await tran.RollbackAsync();
                        throw;
                    }

                    // The project's own database is initialised only after its row is committed.
                    // Load then calls Init again and, finding no settings row, seeds one.
                    await _DataService.Init(newProject.Id);
                    await Load(Settings.Website.Url);
                    return true;
                }
            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// Makes two attempts, each request limited to 3 seconds: first /favicon.ico decoded as an
        /// ICO, then each link on the home page whose rel contains "icon". A failure in one attempt
        /// moves on to the next. The result is the first image that is square and at least 16
        /// pixels wide, scaled to a 16×16 PNG; otherwise null.
        /// </summary>
        private async Task<byte[]?> GetFavicon()
        {
            try
            {
                using var client = _httpClientFactory.CreateClient("HttpClient-2");
                client.Timeout = TimeSpan.FromMilliseconds(3000);
                try
                {
                    await using var stream =
                        await client.GetStreamAsync(Settings.Website.Url + "/favicon.ico");
                    try
                    {
                        // An ICO can hold several images; only the first frame is taken and
                        // re-encoded as PNG so System.Drawing can load it.
                        System.Windows.Media.Imaging.IconBitmapDecoder decoder = new System.Windows.Media.Imaging
                            .IconBitmapDecoder(
                            stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
                            System.Windows.Media.Imaging.BitmapCacheOption.None);
                        using MemoryStream memoryStream = new MemoryStream();
                        System.Windows.Media.Imaging.PngBitmapEncoder encoder = new();
                        encoder.Frames.Add(decoder.Frames[0]);
                        encoder.Save(memoryStream);
                        // Rewound so the Bitmap reads the PNG from its start rather than from the
                        // end where Save left the position.
                        memoryStream.Position = 0;

                        using (Bitmap bitmap32 = new Bitmap(memoryStream))
                        {
                            // Rejects e.g. a 32×24 or an 8×8 image, and the exception sends
                            // control on to the link search; a 48×48 image passes and is drawn
                            // down to 16×16.
                            if (bitmap32.Width < 16 || bitmap32.Width != bitmap32.Height)
                            {
                                throw new Exception("иконка не квадратная");
                            }

                            using Bitmap bitmap16 = new Bitmap(16, 16);
                            using Graphics g = Graphics.FromImage(bitmap16);
                            g.DrawImage(bitmap32, new RectangleF(0, 0, 16, 16));
                            using MemoryStream result = new MemoryStream();
                            bitmap16.Save(result, System.Drawing.Imaging.ImageFormat.Png);
                            return result.ToArray();
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
                catch (Exception e)
                {
                }


                // Reached when favicon.ico is missing, is not an ICO, or fails the size check.
                using var homePage = await client.GetAsync(Settings.Website.Url, HttpCompletionOption.ResponseHeadersRead);
                _htmlParser.LoadHtml(await homePage.Content.ReadAsStringAsync());
                // Candidate hrefs come from link elements whose rel contains "icon"
                // case-sensitively, so "icon", "shortcut icon" and "apple-touch-icon" all match.
                // The HashSet drops duplicate hrefs.
                HashSet<string>? src = _htmlParser
                    .FindHtmlElements("link", new HtmlParserSearchOptions(default(HtmlParserWhatGet)))?
                    .Where(x => x.Attributes is not null && x.Attributes.TryGetValue("rel", out var rel) &&
                                rel is not null &&
                                rel.IndexOf("icon", StringComparison.InvariantCulture) > -1 &&
                                x.Attributes.TryGetValue("href", out var href) &&
                                href is not null)
                    .Select(x => x.Attributes["href"]).ToHashSet();

                // Null only when the parser returned no element list at all.
                if (src is null)
                    return null;
                foreach (var href in src)
                {
                    if (href is null) continue;
                    try
                    {
                        string? url = href;
                        if (url.IndexOf("//", StringComparison.InvariantCulture) == 0)
                        {
                            url = Settings.Website.Protocol + ":" + url;
                        }
                        else if (url.IndexOf("/", StringComparison.InvariantCulture) == 0)
                        {
                            url = Settings.Website.Url + url;
                        }
                        else if (!url.StartsWith("http", StringComparison.InvariantCulture))
                        {
                            url = Settings.Website.Url + "/" + url;
                        }

                        // This request is read only for status and headers; the body is fetched by
                        // a second request below.
                        using var response =
                            await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                        // Requires status 200 and a Content-Type equal to image/png or
                        // image/x-icon; icons served under any other type are skipped.
                        if (response.StatusCode != HttpStatusCode.OK ||
                            (!Equals(response.Content.Headers.ContentType, MediaTypeHeaderValue.Parse("image/png")) &&
                             !Equals(response.Content.Headers.ContentType,
                                 MediaTypeHeaderValue.Parse("image/x-icon"))))
                        {
                            continue;
                        }

                        await using var stream = await client.GetStreamAsync(url);
                        try
                        {
                            // Loaded directly by System.Drawing without the ICO decoder, then
                            // given the same square and size check and 16×16 scaling as the
                            // favicon.ico path.
                            using var bitmap32 = new Bitmap(stream);
                            if (bitmap32.Width < 16 || bitmap32.Width != bitmap32.Height)
                            {
                                // Caught just below, so the loop tries the next href.
                                throw new Exception("иконка не квадратная");
                            }

                            using Bitmap bitmap16 = new Bitmap(16, 16);
                            using Graphics g = Graphics.FromImage(bitmap16);
                            g.DrawImage(bitmap32, new RectangleF(0, 0, 16, 16));
                            using MemoryStream result = new MemoryStream();
                            bitmap16.Save(result, System.Drawing.Imaging.ImageFormat.Png);
                            return result.ToArray();
                        }
                        catch (Exception e)
                        {
                        }
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Upserts one row keyed "Settings", holding the whole SettingModel as JSON, in the project
        /// database chosen by Settings.Id; Settings.Id must be set before calling. A failure rolls
        /// the transaction back and is not passed to the caller.
        /// </summary>
        public async Task Save()
        {
            await _DataService.ProjectDbContextFactory(Settings.Id, async db =>
            {
                await using var tran = await db.Database.BeginTransactionAsync();
                try
                {
                    var setting = await db.Settings.FirstOrDefaultAsync(x => x.Key == "Settings");
                    string json = JsonSerializer.Serialize(Settings, _jsonSerializerOptions);
                    if (setting is not null)
                    {
                        setting.Value = json;
                    }
                    else
                    {
                        await db.Settings.AddAsync(new Setting() { Key = "Settings", Value = json });
                    }

                    await db.SaveChangesAsync();
                    await tran.CommitAsync();
                }
                catch (Exception e)
                {
                    await tran.RollbackAsync();
                }
            });
        }

        /// <summary>
        /// Any failure, including an unknown project URL, surfaces as a single exception with a
        /// fixed message.
        /// </summary>
        public async Task Load(string url)
        {
            try
            {
                Project? project = await _DataService.ApplicationDbContext.Projects.FirstOrDefaultAsync
                    (x => x.Name == url);
                if (project is null)
                    throw new Exception("Нет такого проекта");
                // Init runs before the factory is used so the project's database is ready; it runs
                // on every load.
                await _DataService.Init(project.Id);

                await _DataService.ProjectDbContextFactory(project.Id, async db =>
                {
                    var settings = await db.Settings.FirstOrDefaultAsync(x => x.Key == "Settings");
                    if (settings is not null && settings.Value is not null)
                    {
                        // The deserialised object replaces Settings, with defaults if the JSON is
                        // null. Uri is rebuilt from the stored Url, so a missing Url throws and
                        // fails the load.
                        Settings =
                            JsonSerializer.Deserialize<SettingModel>(settings.Value, _jsonSerializerOptions) ??
                            new SettingModel();
                        Settings.Website.Uri = new Uri(Settings.Website.Url);
                    }
                    else
                    {
                        // No settings row yet, as for a project just created: seed it from the URL
                        // and persist it. Settings.Id is set first because Save picks the database
                        // by it.
                        Uri myUri = new Uri(url);
                        Settings.Id = project.Id;
                        Settings.Website.Url = url;
                        // For a brand-new project this replaces the Authority-based Domain set in
                        // AddOrOpenIsNew with the host alone, e.g. "example.com" rather than
                        // "example.com:8080".
                        Settings.Website.Domain = myUri.Host;
                        Settings.Website.Protocol = myUri.Scheme;
                        Settings.Website.Uri = myUri;
                            
                        await Save();
                    }
                });

                // Recomputed from the current machine on every load, so a saved maximum is never
                // used.
                Settings.Scanner.MaxTaskQuantity = Environment.ProcessorCount;
                // A count outside 1..MaxTaskQuantity is reset to half the cores rounded up, then
                // saved: 8 cores give 4, 5 give 3 and 1 gives 1. Decimal division keeps the .5
                // that integer division would drop.
                if (Settings.Scanner.TaskQuantity < 1 ||
                    Settings.Scanner.TaskQuantity > Settings.Scanner.MaxTaskQuantity)
                {
                    Settings.Scanner.TaskQuantity =
                        (int)Math.Ceiling(Settings.Scanner.MaxTaskQuantity / (decimal)2);
                    await Save();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка загрузки настроек");
            }
        }
    }
}
