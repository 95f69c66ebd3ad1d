/*
 * Downloads the newest application firmware from a remote server, verifies it, and combines it
 * with locally stored factory support images into a flashable package. DownloadLatestAsync fetches
 * a JSON release manifest and checks it with Valid. It compares the manifest's version with the
 * highest version found in the factory manifest and in saved releases. It then streams the binary
 * under a byte cap into a temporary file, checks its size and SHA-256, and moves it into a
 * per-release directory next to a copy of the manifest. LoadPackageAsync rereads that directory,
 * verifies it again, and places the factory images at 0x1000, 0x8000 and 0xE000 ahead of the
 * application image at 0x10000.
 */
using System.Globalization;
using System.Linq;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using VelreLor.Models;

namespace VelreLor.Services;

public sealed partial class RemoteFirmwareService : IRemoteFirmwareService
{
    /// <summary>
    /// Lets JSON property names in any casing bind to the record parameters, such as "sizeBytes" to
    /// SizeBytes.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// The release Id becomes part of a directory name ("remote-{Id}"), so it is limited to 1–80
    /// letters, digits, underscores or hyphens, which excludes path separators and dots.
    /// </summary>
    private static readonly Regex SafeId = new("^[A-Za-z0-9_-]{1,80}$", RegexOptions.CultureInvariant);
    /// <summary>
    /// 32 MiB, which is 33,554,432 bytes; Valid rejects any manifest whose SizeBytes is above this.
    /// </summary>
    private const long MaximumFirmwareBytes = 32L * 1024 * 1024;
    private readonly HttpClient _httpClient;
    private readonly string _factoryFirmwareDirectory;
    private readonly string _remoteDirectory;

    public RemoteFirmwareService(HttpClient httpClient, string appDataDirectory, string factoryFirmwareDirectory)
    {
        _httpClient = httpClient;
        _factoryFirmwareDirectory = factoryFirmwareDirectory;
        // Each downloaded release is kept in its own "remote-{Id}" subfolder here, and
        // GetCurrentVersionAsync scans the whole tree for release.json files.
        _remoteDirectory = Path.Combine(appDataDirectory, "Firmware", "Remote");
    }

    public async Task<OperationResult<FirmwarePackage>> DownloadLatestAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var manifestRequest = new HttpRequestMessage(HttpMethod.Get, HttpConstants.AlbemexFirmwareLatestUrl);
            // Only the headers are awaited, so the status can be checked before any body is read.
            using var manifestResponse = await _httpClient.SendAsync(manifestRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (!manifestResponse.IsSuccessStatusCode)
                return OperationResult<FirmwarePackage>.Failure("firmware_server", $"Firmware server returned HTTP {(int)manifestResponse.StatusCode}.");
            manifestResponse.EnsureSuccessStatusCode();

            var release = await manifestResponse.Content.ReadFromJsonAsync<RemoteRelease>(cancellationToken: cancellationToken)
                ?? throw new InvalidDataException("Firmware manifest is empty.");
            if (!Valid(release))
                return OperationResult<FirmwarePackage>.Failure("firmware_untrusted", "The server firmware metadata is invalid.");

            // A result above zero means the server version is strictly newer. For example, server
            // "1.2.0" against local "1.10.0" compares 2 with 10 numerically and gives a negative
            // result, so this reports up to date.
            var current = CompareVersions(release.Version, await GetCurrentVersionAsync(cancellationToken));
            if (current <= 0)
                return OperationResult<FirmwarePackage>.Failure("firmware_up_to_date", "The connected grill already uses the latest available firmware.");

            using var firmwareRequest = new HttpRequestMessage(HttpMethod.Get, HttpConstants.AlbemexFirmwareApplicationDownloadUrl);
            using var firmwareResponse = await _httpClient.SendAsync(firmwareRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            if (!firmwareResponse.IsSuccessStatusCode)
                return OperationResult<FirmwarePackage>.Failure("firmware_server", $"Firmware server returned HTTP {(int)firmwareResponse.StatusCode}.");
            firmwareResponse.EnsureSuccessStatusCode();

            var packageRoot = new DirectoryInfo(_remoteDirectory);
            Directory.CreateDirectory(packageRoot.FullName);
            // Directory names are sorted as strings, not by version. The first four are kept and
            // the rest are deleted, and this happens before the new folder is created, so up to
            // five can exist afterwards.
            var existing = packageRoot.GetDirectories("remote-*").OrderByDescending(directory => directory.Name).Skip(4);
            foreach (var stale in existing) stale.Delete(true);

            var packageDirectory = Path.Combine(packageRoot.FullName, $"remote-{release.Id}");
            Directory.CreateDirectory(packageDirectory);
            var firmwarePath = Path.Combine(packageDirectory, "firmware.bin");
            var releasePath = Path.Combine(packageDirectory, "release.json");
            // Bytes go to a ".download" file first, so an existing firmware.bin is replaced only
            // after the size and hash checks below pass.
            var temporaryPath = firmwarePath + ".download";

            await using var source = await firmwareResponse.Content.ReadAsStreamAsync(cancellationToken);
            // The scoped using closes the file before its length and hash are read, so every
            // written byte is counted.
            await using (var target = File.Create(temporaryPath))
                await CopyBoundedAsync(source, target, release.SizeBytes, cancellationToken);

            // CopyBoundedAsync only stops oversized bodies; a short body is caught here by the
            // length comparison.
            if (new FileInfo(temporaryPath).Length != release.SizeBytes || !await HashMatchesAsync(temporaryPath, release.Sha256, cancellationToken))
                return OperationResult<FirmwarePackage>.Failure("firmware_integrity_failed", "The downloaded firmware failed integrity checking.");

            if (File.Exists(firmwarePath)) File.Delete(firmwarePath);
            File.Move(temporaryPath, firmwarePath);
            // release.json is written last. LoadPackageAsync needs both files, so a run that fails
            // earlier leaves no loadable package from this attempt.
            await File.WriteAllTextAsync(releasePath, JsonSerializer.Serialize(release, new JsonSerializerOptions { WriteIndented = true }), cancellationToken);

            // Reloading from disk hashes the firmware again and attaches the factory images
            // through the same path used for saved packages.
            return await LoadPackageAsync(packageDirectory, _factoryFirmwareDirectory, cancellationToken);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // The filter sends caller-requested cancellation here; other cancellations fall
            // through to the next handler.
            return OperationResult<FirmwarePackage>.Failure("cancelled", "The firmware download was cancelled.");
        }
        catch (TaskCanceledException)
        {
            // A TaskCanceledException that the caller's token did not cause is treated as the HTTP
            // client timing out.
            return OperationResult<FirmwarePackage>.Failure("download_missing", "The firmware server did not respond in time.");
        }
        catch (HttpRequestException exception)
        {
            var message = string.IsNullOrWhiteSpace(exception.Message)
                ? "The firmware server is unavailable."
                : exception.Message;
            return OperationResult<FirmwarePackage>.Failure("firmware_server", message);
        }
        catch (Exception exception)
        {
            return OperationResult<FirmwarePackage>.Failure("remote_update_failed", exception.Message);
        }
    }

    /// <summary>
    /// Static, so it can be used for any saved package directory. Failures carry only an error code
    /// with an empty message. JSON parse errors are not caught here and reach the caller.
    /// </summary>
    public static async Task<OperationResult<FirmwarePackage>> LoadPackageAsync(string directory, string factoryDirectory, CancellationToken cancellationToken)
    {
        var releasePath = Path.Combine(directory, "release.json");
        var firmwarePath = Path.Combine(directory, "firmware.bin");
        if (!File.Exists(releasePath) || !File.Exists(firmwarePath))
            return OperationResult<FirmwarePackage>.Failure("firmware_missing", "");

        var release = JsonSerializer.Deserialize<RemoteRelease>(await File.ReadAllTextAsync(releasePath, cancellationToken), JsonOptions);
        if (!Valid(release) || new FileInfo(firmwarePath).Length != release!.SizeBytes ||
            !await HashMatchesAsync(firmwarePath, release.Sha256, cancellationToken))
        {
            return OperationResult<FirmwarePackage>.Failure("firmware_integrity_failed", "");
        }

        var support = await LoadFactorySupportImagesAsync(factoryDirectory, cancellationToken);
        if (!support.IsSuccess || support.Value is null)
            return OperationResult<FirmwarePackage>.Failure(support.ErrorCode ?? "factory_support_missing", "");

        // The support images come first, followed by the application image at 0x10000, which is
        // sized and hashed from the release manifest.
        return OperationResult<FirmwarePackage>.Success(new FirmwarePackage(
            $"remote-{release.Id}",
            $"VelreLor {release.Version} (online)",
            release.Version,
            "ESP32",
            false,
            false,
            [
                .. support.Value,
                new FirmwareImage(firmwarePath, 0x10000, release.SizeBytes, release.Sha256)
            ]), "");
    }

    /// <summary>
    /// Collects the factory manifest version and every valid saved release version, then returns
    /// the highest by CompareVersions, or "0.0.0" when none are found.
    /// </summary>
    private async Task<string> GetCurrentVersionAsync(CancellationToken cancellationToken)
    {
        var versions = new List<string>();
        var factoryPath = Path.Combine(_factoryFirmwareDirectory, "manifest.json");
        if (File.Exists(factoryPath))
        {
            var factory = JsonSerializer.Deserialize<FactorySupportManifest>(await File.ReadAllTextAsync(factoryPath, cancellationToken), JsonOptions);
            if (!string.IsNullOrWhiteSpace(factory?.Version)) versions.Add(factory.Version);
        }

        if (Directory.Exists(_remoteDirectory))
        {
            foreach (var releasePath in Directory.EnumerateFiles(_remoteDirectory, "release.json", SearchOption.AllDirectories))
            {
                var release = JsonSerializer.Deserialize<RemoteRelease>(await File.ReadAllTextAsync(releasePath, cancellationToken), JsonOptions);
                if (Valid(release)) versions.Add(release!.Version);
            }
        }

        return versions.OrderByDescending(value => value, Comparer<string>.Create(CompareVersions)).FirstOrDefault() ?? "0.0.0";
    }

    private static async Task<OperationResult<IReadOnlyList<FirmwareImage>>> LoadFactorySupportImagesAsync(string factoryDirectory, CancellationToken cancellationToken)
    {
        var manifestPath = Path.Combine(factoryDirectory, "manifest.json");
        if (!File.Exists(manifestPath))
            return OperationResult<IReadOnlyList<FirmwareImage>>.Failure("factory_manifest_missing", "");

        var manifest = JsonSerializer.Deserialize<FactorySupportManifest>(await File.ReadAllTextAsync(manifestPath, cancellationToken), JsonOptions);
        if (manifest?.Images is null)
            return OperationResult<IReadOnlyList<FirmwareImage>>.Failure("factory_manifest_invalid", "");

        var images = new List<FirmwareImage>();
        // All three offsets are required. The first manifest entry whose parsed offset matches is
        // used, and a missing entry fails the whole package.
        foreach (var requiredOffset in new[] { 0x1000L, 0x8000L, 0xE000L })
        {
            // Offsets are matched by numeric value, so "0x8000" and "32768" select the same entry.
            var source = manifest.Images.FirstOrDefault(image => TryParseOffset(image.Offset, out var offset) && offset == requiredOffset);
            if (source is null || string.IsNullOrWhiteSpace(source.File) || string.IsNullOrWhiteSpace(source.Sha256))
                return OperationResult<IReadOnlyList<FirmwareImage>>.Failure("factory_support_missing", "");

            var path = Path.Combine(factoryDirectory, Path.GetFileName(source.File));
            // The manifest file name must already be a bare name, so the image always resolves
            // inside factoryDirectory. Its size and hash must also match the manifest.
            if ((source.File != Path.GetFileName(source.File) || !File.Exists(path)) ||
                new FileInfo(path).Length != source.Size || !await HashMatchesAsync(path, source.Sha256, cancellationToken))
            {
                return OperationResult<IReadOnlyList<FirmwareImage>>.Failure("factory_support_invalid", "");
            }

            images.Add(new FirmwareImage(path, requiredOffset, source.Size, source.Sha256));
        }

        return OperationResult<IReadOnlyList<FirmwareImage>>.Success(images, "");
    }

    /// <summary>
    /// Requires a directory-safe Id, a non-blank Version, a size from 1 byte to 32 MiB, and a
    /// 64-digit hex SHA-256.
    /// </summary>
    private static bool Valid(RemoteRelease? release) =>
        release is not null && SafeId.IsMatch(release.Id ?? "") && !string.IsNullOrWhiteSpace(release.Version) &&
        release.SizeBytes is > 0 and <= MaximumFirmwareBytes && Regex.IsMatch(release.Sha256 ?? "", "^[0-9A-Fa-f]{64}$");

    /// <summary>
    /// Strips leading "v"/"V" and splits on "-", "+", "." and "_". Each pair of pieces is compared
    /// numerically when both parse and differ, otherwise as case-insensitive ordinal text, and a
    /// missing piece counts as "". For example, "1.2" against "1.2.0" compares "" with "0" as text
    /// and ranks 1.2 lower, and "01" against "1" falls back to text and ranks "01" lower.
    /// </summary>
    private static int CompareVersions(string left, string right)
    {
        var leftParts = (left ?? "").Trim().TrimStart('v', 'V').Split('-', '+', '.', '_');
        var rightParts = (right ?? "").Trim().TrimStart('v', 'V').Split('-', '+', '.', '_');
        for (var index = 0; index < Math.Max(leftParts.Length, rightParts.Length); index++)
        {
            var a = index < leftParts.Length ? leftParts[index] : "";
            var b = index < rightParts.Length ? rightParts[index] : "";
            if (long.TryParse(a, out var ai) && long.TryParse(b, out var bi) && ai != bi) return ai.CompareTo(bi);
            var comparison = string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            if (comparison != 0) return comparison;
        }
        return 0;
    }

    /// <summary>
    /// Throws as soon as the running total exceeds expectedBytes, before the extra chunk is
    /// written. DownloadLatestAsync reports this as remote_update_failed. The checked addition
    /// turns a long overflow into an exception instead of wrapping.
    /// </summary>
    private static async Task CopyBoundedAsync(Stream source, Stream target, long expectedBytes, CancellationToken cancellationToken)
    {
        var buffer = new byte[81920];
        long total = 0;
        while (await source.ReadAsync(buffer, cancellationToken) is var read && read > 0)
        {
            total = checked(total + read);
            if (total > expectedBytes) throw new InvalidDataException("firmware_too_large");
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
        }
    }

    /// <summary>
    /// Hashes the file in 80 KB chunks without loading it whole. ToHexString yields uppercase hex,
    /// so the comparison ignores case and surrounding whitespace in the expected value.
    /// </summary>
    private static async Task<bool> HashMatchesAsync(string path, string expected, CancellationToken cancellationToken)
    {
        await using var stream = File.OpenRead(path);
        using var sha = SHA256.Create();
        var buffer = new byte[81920];
        int read;
        while ((read = await stream.ReadAsync(buffer, cancellationToken)) > 0)
            sha.TransformBlock(buffer, 0, read, null, 0);
        sha.TransformFinalBlock([], 0, 0);
        return sha.Hash is { } hash && Convert.ToHexString(hash).Equals(expected.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A "0x"/"0X" prefix is parsed as hex with the invariant culture; any other value, including
    /// null, goes through plain long.TryParse using the current culture.
    /// </summary>
    internal static bool TryParseOffset(string value, out long offset) =>
        value?.StartsWith("0x", StringComparison.OrdinalIgnoreCase) == true
            ? long.TryParse(value[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out offset)
            : long.TryParse(value, out offset);

    /// <summary>
    /// Model is read from and written to release.json, but Valid does not check it.
    /// </summary>
    private sealed record RemoteRelease(string Id, string Version, string Model, long SizeBytes, string Sha256);
    internal sealed record FactorySupportManifest(string Version, IReadOnlyList<FactorySupportImage> Images);
    internal sealed record FactorySupportImage(string File, string Offset, long Size, string Sha256);
}
