/*
 * Exercises the API client, RemoteFirmwareService and UploadReportQueue directly, without pages,
 * against a StandInServer that each test starts on a loopback port. StartServerAsync writes the
 * shared image into the test folder and serves it under the given version, optionally with an
 * overridden SHA-256. DownloadAsync builds a fresh HttpClient and firmware service over that
 * server, storing packages in the same folder and taking support images from the factory
 * directory. Because the folder persists across calls within a test, a second download sees the
 * release the first one stored.
 */
using VelreLor.Models;
using VelreLor.Services;
using VelreLor.Stubs.Server;

namespace VelreLor.Tests;

/// <summary>
/// J8 and J13 through the project's API client, remote firmware service and upload queue,
/// against the VelreLor server stand-in on a loopback port.
/// </summary>
[Collection(TestPlatform.SessionCollection)]
public sealed class ServerJobsTests : IDisposable
{
    /// <summary>
    /// Each byte is i*7 truncated to a byte, giving 70,000 bytes of repeating, non-zero content.
    /// </summary>
    private static readonly byte[] Firmware = Enumerable.Range(0, 70_000).Select(i => (byte)(i * 7)).ToArray();
    private static readonly string FactoryDirectory = Path.Combine(AppContext.BaseDirectory, "Firmware");
    private readonly string _folder = TestPlatform.NewFolder();

    /// <summary>
    /// The folder holds the downloaded packages, the queue file and the served images, so deleting
    /// it removes everything a test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public async Task J8_NewerReleaseDownloadsIntoAPackageWithTheFactorySupportImages()
    {
        await using var server = await StartServerAsync("1.1.0");

        var result = await DownloadAsync(server);

        Assert.True(result.IsSuccess, $"{result.ErrorCode} {result.Diagnostic}");
        Assert.Equal("1.1.0", result.Value!.Version);
        // The package holds the factory support images plus the downloaded image last, at the
        // highest of the four offsets.
        Assert.Equal([0x1000L, 0x8000L, 0xE000L, 0x10000L], result.Value.Images.Select(image => image.Offset));
        // The last image is the downloaded application, and its bytes must match what the server
        // served.
        Assert.Equal(Firmware, await File.ReadAllBytesAsync(result.Value.Images[^1].Path));
        // The stored release now counts as the current version.
        Assert.Equal("firmware_up_to_date", (await DownloadAsync(server)).ErrorCode);
    }

    [Fact]
    public async Task J8_SameVersionIsUpToDateAndAMismatchedHashFailsIntegrity()
    {
        // The first server is disposed when this statement ends, before the second one starts.
        await using (var same = await StartServerAsync("1.0.0"))
            Assert.Equal("firmware_up_to_date", (await DownloadAsync(same)).ErrorCode);

        await using var forged = await StartServerAsync("1.1.0", sha256: new string('0', 64));

        Assert.Equal("firmware_integrity_failed", (await DownloadAsync(forged)).ErrorCode);
        // A failed check must leave no firmware.bin anywhere under the folder, including its
        // subfolders.
        Assert.Empty(Directory.GetFiles(_folder, "firmware.bin", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task J13_ReportQueuedWhileTheServerIsDownIsSentByFlushOnceItIsUp()
    {
        TestPlatform.Install();
        var port = TestPlatform.FreePort();
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/api/") };
        var api = new VelreLorApiClient(http, new AppSessionStore());
        // The client points at a port with no listener and the queue keeps its file under the test
        // folder, so the first enqueue cannot send and leaves the report on disk.
        var queue = new UploadReportQueue(api, _folder);
        var queuePath = Path.Combine(_folder, "Telemetry", "pending-uploads.json");
        var email = NewEmail();

        await queue.EnqueueAndFlushAsync(email, "24:0a:c4:12:34:56", "1.1.0", default);
        Assert.Contains("24:0a:c4:12:34:56", await File.ReadAllTextAsync(queuePath));

        // The server binds that same port, so the client's unchanged address now reaches it.
        await using var server = await StartServerAsync("1.1.0", port);
        await RegisterAsync(api, email);
        Assert.True((await api.VerifyCodeAsync(email, server.LastCode(email)!, default)).IsSuccess);
        await queue.FlushAsync(default);

        var report = Assert.Single(server.Reports);
        Assert.Equal(("24:0a:c4:12:34:56", "1.1.0"), (report.MacAddress, report.FirmwareVersion));
        // A successful flush rewrites the queue file as an empty JSON array rather than deleting
        // it.
        Assert.Equal("[]", await File.ReadAllTextAsync(queuePath));
    }

    private async Task<StandInServer> StartServerAsync(string version, int port = 0, string? sha256 = null)
    {
        // The file name carries the version, so two servers started in one test never write the
        // same file.
        var path = Path.Combine(_folder, $"server-{version}.bin");
        await File.WriteAllBytesAsync(path, Firmware);
        return await StandInServer.StartAsync(path, version, port, sha256);
    }

    private async Task<OperationResult<FirmwarePackage>> DownloadAsync(StandInServer server)
    {
        // Each call gets its own client, disposed when the call ends, while the shared folder
        // keeps stored packages between calls.
        using var http = new HttpClient { BaseAddress = server.BaseAddress };
        return await new RemoteFirmwareService(http, _folder, FactoryDirectory).DownloadLatestAsync(default);
    }

    private static async Task RegisterAsync(VelreLorApiClient api, string email)
    {
        var result = await api.RegisterAsync("Grill Owner", email, "en", "pl", true, "newsletter-v1-2026-08-13", "2.0", "privacy-v2-2026-08-17", default);
        // If registration fails, the assertion shows the result's error code.
        Assert.True(result.IsSuccess, result.ErrorCode);
    }

    /// <summary>Mixed case, as typed; the client lower-cases it only when verifying.</summary>
    private static string NewEmail() => $"Owner.{Guid.NewGuid():N}@Example.com";
}
