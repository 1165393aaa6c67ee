/*
 * Tests ApiService and ToolService with a FakeHttpClientFactory that builds each response from the
 * given function and exposes a Requests list the tests inspect. ApiService fetches a global
 * content entry by key and deserialises the JSON string stored inside it into a model. ToolService
 * downloads a file to disk with up to three attempts and reads a file's version.
 */
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Updater.Models;
using Updater.Services;

namespace Tests.Updater;

public class ServiceTests
{
    /// <summary>
    /// camelCase naming lets lower-case JSON keys such as url and items bind to the model's Url and
    /// Items properties.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    [Fact]
    public async Task ApiServiceReadsTheVersionListFromTheContentJson()
    {
        // The model JSON, with a CRLF inside, is itself a string stored under data.content of the
        // response, so it has to be parsed twice.
        var content = "{\"url\":\"https://files\",\r\n\"items\":[{\"version\":\"1.5\",\"files\":[\"a.dll\",\"b.exe\"]}]}";
        var factory = new FakeHttpClientFactory(_ => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent(JsonSerializer.Serialize(new { data = new { content } }))
        });

        var versions = await new ApiService(factory, Options).GetGlobalContentByKey<VersionInfoModel>("APP_UPDATER_VERSIONS");

        Assert.Equal("https://files", versions.Url);
        Assert.Equal("1.5", versions.Items.Single().Version);
        Assert.Equal(new[] { "a.dll", "b.exe" }, versions.Items[0].Files);
        Assert.EndsWith("/GlobalContent/GetByKey/APP_UPDATER_VERSIONS", factory.Requests.Single().RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task ApiServiceGivesDefaultOnANon200Answer()
    {
        // A 500 status gives the default value, null for this class, and the single recorded
        // request shows there is no retry.
        var factory = new FakeHttpClientFactory(_ => new HttpResponseMessage(HttpStatusCode.InternalServerError));

        Assert.Null(await new ApiService(factory, Options).GetGlobalContentByKey<VersionInfoModel>("KEY"));
        Assert.Single(factory.Requests);
    }

    [Fact]
    public async Task ToolServiceDownloadWritesTheFileFromA200Answer()
    {
        // A random file name in the temp folder keeps runs apart; the finally block removes the
        // file.
        var destination = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
        var factory = new FakeHttpClientFactory(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(new byte[] { 1, 2, 3 }) });
        try
        {
            Assert.True(await new ToolService(factory, Options).Download("https://files/a.dll", destination));
            Assert.Equal(new byte[] { 1, 2, 3 }, await File.ReadAllBytesAsync(destination));
        }
        finally
        {
            File.Delete(destination);
        }
    }

    [Fact]
    public async Task ToolServiceDownloadFailsAfterThreeFailedAttempts()
    {
        var destination = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
        // Every request throws, so all three attempts fail; Download returns false and leaves no
        // file behind.
        var factory = new FakeHttpClientFactory(_ => throw new HttpRequestException("down"));

        Assert.False(await new ToolService(factory, Options).Download("https://files/a.dll", destination));
        Assert.Equal(3, factory.Requests.Count);
        Assert.False(File.Exists(destination));

        // A 404 answer also counts as failure and writes nothing.
        var notFound = new FakeHttpClientFactory(_ => new HttpResponseMessage(HttpStatusCode.NotFound));
        Assert.False(await new ToolService(notFound, Options).Download("https://files/a.dll", destination));
        Assert.False(File.Exists(destination));
    }

    [Fact]
    public void ToolServiceGetVersionReadsTheFileVersionSo1_10IsNewerThan1_9()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");
        // Builds an assembly that carries AssemblyFileVersion 1.9 and saves it as an exe, so
        // GetVersion has a real file to read.
        var assembly = new PersistedAssemblyBuilder(new AssemblyName("Installed"), typeof(object).Assembly);
        assembly.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) })!, new object[] { "1.9" }));
        assembly.DefineDynamicModule("Installed");
        try
        {
            assembly.Save(path);
            var installed = new ToolService(new FakeHttpClientFactory(_ => null!), Options).GetVersion(path);
            // Version compares each part as a number, so 1.10 (minor part 10) is newer than 1.9
            // (minor part 9), although comparing the strings would put 1.9 after 1.10.
            Assert.True(Version.Parse("1.10") > installed);
            Assert.False(Version.Parse("1.9") > installed);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
