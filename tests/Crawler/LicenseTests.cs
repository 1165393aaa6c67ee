using System.Net;
using WC.Data.Entities;
using WebCrawler.Models;
using WebCrawler.Services;

namespace Tests.Crawler;

public class LicenseTests
{
    private const string Code = "AB12-CD34-EF56-GH78-IJ90-KL12-MN34-OP56";

    [Fact]
    public void AcceptsOnlyTheKeyAndCodeFormsItDefines()
    {
        using var host = new CrawlerHost();
        var license = host.License;

        Assert.True(license.ValidateLicenseKeyCode("1000000", Code, out var key, out var code));
        Assert.Equal((1000000L, Code), (key, code));
        Assert.True(license.ValidateLicenseKeyCode(1234567L, Code, out key, out _));
        Assert.Equal(1234567L, key);

        // Keys: a number string of at least 1000000 or a long (as stored).
        foreach (var bad in new object?[] { "999999", "12a4567", "", 1234567, null })
        {
            Assert.False(license.ValidateLicenseKeyCode(bad, Code, out key, out code));
            Assert.Equal((0L, ""), (key, code));
        }
        // Codes: eight groups of four capital letters or digits.
        foreach (var bad in new object?[] { Code.ToLowerInvariant(), Code[..^5], Code + "-AB12", Code.Replace('-', '_'), " " + Code, null })
        {
            Assert.False(license.ValidateLicenseKeyCode("1000000", bad, out key, out code));
            Assert.Equal((0L, ""), (key, code));
        }
    }

    [Fact]
    public async Task CheckLicenseWithoutAStoredLicenceIsNotSuccess()
    {
        using var host = new CrawlerHost();
        // No licence server answers: every request fails.
        var http = new FakeHttpClientFactory(_ => throw new HttpRequestException("no server", null, HttpStatusCode.ServiceUnavailable));
        var license = new LicenseService(host.Setting, http, host.Data);

        var response = await license.CheckLicense();
        Assert.NotEqual(LicenseResponseStatus.Success, response.Status);
        Assert.Equal(0, license.LicenseKey);

        // A stored licence of a form it does not accept is not sent either.
        await license.SetLicenseToDatabase(new AppLicense { Key = 1, Code = "bad" });
        Assert.NotEqual(LicenseResponseStatus.Success, (await license.CheckLicense()).Status);
        Assert.Empty(http.Requests);
    }
}
