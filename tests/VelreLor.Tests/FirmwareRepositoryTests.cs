/*
 * Tests FirmwareRepository against the bundled Firmware folder and a fresh app-data folder, which
 * each test deletes in its finally block. The tests cover the ids and order of listed packages
 * (factory, remote, backup and import), committing a partial backup, naming of repeated imports,
 * what deletion refuses to touch, and hash checks on import and validate. Remote packages are laid
 * out on disk by WriteRemotePackage, one of them with a hash that does not match its firmware
 * file.
 */
using System.Security.Cryptography;
using System.Text.Json;
using VelreLor.Models;
using VelreLor.Services;
using DeviceInfo = VelreLor.Models.DeviceInfo;

namespace VelreLor.Tests;

public sealed class FirmwareRepositoryTests
{
    /// <summary>
    /// 1,048,576 bytes, used as a flash size and as a backup or import length.
    /// </summary>
    private const long OneMiB = 1024 * 1024;
    private static readonly string BundledFirmware = Path.Combine(AppContext.BaseDirectory, "Firmware");
    /// <summary>
    /// A fixed time, passed to both CreatePartialBackupPath and CommitBackupAsync so that the
    /// backup's path is the same in both calls.
    /// </summary>
    private static readonly DateTimeOffset Timestamp = new(2026, 8, 20, 10, 30, 0, TimeSpan.Zero);

    private static DeviceInfo Device(long flashSize) =>
        new(new SerialDevice("/dev/cu.usbserial-0001", 0x10C4, 0xEA60, "CP2102"), "ESP32-D0WD-V3", flashSize, "24:0a:c4:12:34:56", 460800);

    [Fact]
    public async Task ListAsync_ShowsFactoryRemoteBackupAndImports_AndDeleteRemovesThem()
    {
        var appData = TestPlatform.NewFolder();
        try
        {
            var repository = new FirmwareRepository(BundledFirmware, appData);
            // r2 is intact and r1 has a wrong hash, and the list below is expected to include
            // remote-r2 only.
            WriteRemotePackage(appData, "r2", Enumerable.Repeat((byte)0x42, 5000).ToArray(), damaged: false);
            WriteRemotePackage(appData, "r1", Enumerable.Repeat((byte)0x41, 5000).ToArray(), damaged: true);

            var device = Device(OneMiB);
            var partial = repository.CreatePartialBackupPath(device, Timestamp);
            // The partial file is exactly the device's 1 MiB flash size, so the commit accepts it
            // and moves it away.
            await File.WriteAllBytesAsync(partial, new byte[OneMiB]);
            var backup = await repository.CommitBackupAsync(partial, device, Timestamp, CancellationToken.None);
            Assert.True(backup.IsSuccess, backup.ErrorCode);
            Assert.False(File.Exists(partial));
            // The committed file name contains the MAC with its colons removed.
            Assert.Contains("240ac4123456", Path.GetFileName(backup.Value));

            var source = Path.Combine(appData, "custom.bin");
            await File.WriteAllBytesAsync(source, new byte[OneMiB]);
            var first = await repository.ImportCandidateAsync(source, CancellationToken.None);
            // Importing the same source a second time does not overwrite the first copy; it gets a
            // "-1" suffix.
            var second = await repository.ImportCandidateAsync(source, CancellationToken.None);
            Assert.True(first.Value!.IsConfirmedFullImage);
            Assert.Equal(["custom.bin", "custom-1.bin"], new[] { first.Value.DisplayName, second.Value!.DisplayName });

            var packages = await repository.ListAsync(CancellationToken.None);
            var backupName = Path.GetFileName(backup.Value);
            // The expected order is factory, then remote, then backup, then imports, with
            // custom-1.bin listed before custom.bin.
            Assert.Equal(["factory", "remote-r2", "backup-" + backupName, "import-custom-1.bin", "import-custom.bin"], packages.Select(p => p.Id));

            var factory = packages[0];
            Assert.True(factory.IsFactory);
            Assert.Equal("1.0.0", factory.Version);
            Assert.Equal([0x1000L, 0x8000L, 0xE000L, 0x10000L], factory.Images.Select(i => i.Offset));
            Assert.All(factory.Images, i => Assert.Equal(BundledFirmware, Path.GetDirectoryName(i.Path)));
            // The shipped files must match the shipped manifest, or nothing could be flashed.
            Assert.True((await repository.ValidateAsync(factory, CancellationToken.None)).IsSuccess);

            var stored = packages[2];
            Assert.True(stored.IsConfirmedFullImage);
            var image = Assert.Single(stored.Images);
            // A committed backup becomes a single image at offset 0 with its full size and the
            // SHA-256 of its bytes, here 1 MiB of zeros.
            Assert.Equal((0L, OneMiB, Convert.ToHexStringLower(SHA256.HashData(new byte[OneMiB]))), (image.Offset, image.Size, image.Sha256));
            Assert.Equal(Path.GetFileNameWithoutExtension(backupName), stored.Version);

            Assert.True((await repository.DeleteAsync(packages[1], CancellationToken.None)).IsSuccess);
            Assert.True((await repository.DeleteAsync(stored, CancellationToken.None)).IsSuccess);
            Assert.False(Directory.Exists(Path.Combine(appData, "Firmware", "Remote", "remote-r2")));
            // The damaged r1 was never listed, and deleting r2 leaves its folder in place.
            Assert.True(Directory.Exists(Path.Combine(appData, "Firmware", "Remote", "remote-r1")));
            Assert.True(File.Exists(factory.Images[0].Path));
            Assert.Equal(["factory", "import-custom-1.bin", "import-custom.bin"], (await repository.ListAsync(CancellationToken.None)).Select(p => p.Id));
        }
        finally
        {
            Directory.Delete(appData, recursive: true);
        }
    }

    [Fact]
    public async Task CommitAndDelete_RefuseWrongSizeBackupAndProtectedPackages()
    {
        var appData = TestPlatform.NewFolder();
        try
        {
            var repository = new FirmwareRepository(BundledFirmware, appData);
            // The device claims 4 MiB but the partial file holds only 1 MiB, so the commit must
            // fail and leave no file in Backups.
            var device = Device(4 * OneMiB);
            var partial = repository.CreatePartialBackupPath(device, Timestamp);
            await File.WriteAllBytesAsync(partial, new byte[OneMiB]);

            var backup = await repository.CommitBackupAsync(partial, device, Timestamp, CancellationToken.None);
            Assert.Equal("backup_size_mismatch", backup.ErrorCode);
            Assert.Empty(Directory.GetFiles(Path.Combine(appData, "Firmware", "Backups")));

            var packages = await repository.ListAsync(CancellationToken.None);
            var factory = Assert.Single(packages);
            Assert.Equal("factory_package_protected", (await repository.DeleteAsync(factory, CancellationToken.None)).ErrorCode);

            // A package that claims to be user-made but points outside the app's folders is left alone.
            var outside = Path.Combine(appData, "outside.bin");
            await File.WriteAllBytesAsync(outside, [1, 2, 3]);
            // A copy of the factory package with an import-style id, no factory flag, and an image
            // outside the app's folders.
            var stray = factory with { Id = "import-outside.bin", IsFactory = false, Images = [new FirmwareImage(outside, 0, 3, "")] };
            Assert.False((await repository.DeleteAsync(stray, CancellationToken.None)).IsSuccess);
            Assert.True(File.Exists(outside));
            Assert.True(File.Exists(factory.Images[0].Path));
        }
        finally
        {
            Directory.Delete(appData, recursive: true);
        }
    }

    [Fact]
    public async Task ImportAndValidate_CatchBadOrChangedFiles()
    {
        var appData = TestPlatform.NewFolder();
        try
        {
            var repository = new FirmwareRepository(BundledFirmware, appData);
            var empty = Path.Combine(appData, "empty.bin");
            await File.WriteAllBytesAsync(empty, []);
            Assert.Equal("import_missing", (await repository.ImportCandidateAsync(Path.Combine(appData, "none.bin"), CancellationToken.None)).ErrorCode);
            Assert.Equal("import_empty", (await repository.ImportCandidateAsync(empty, CancellationToken.None)).ErrorCode);

            // 1 MiB + 1 byte is no whole flash size, so it may not be written at 0x0.
            var odd = Path.Combine(appData, "odd.bin");
            // 1 MiB + 1 byte matches no whole flash size, so the file is imported but not
            // confirmed as a full image.
            await File.WriteAllBytesAsync(odd, new byte[OneMiB + 1]);
            var imported = await repository.ImportCandidateAsync(odd, CancellationToken.None);
            Assert.True(imported.IsSuccess, imported.ErrorCode);
            Assert.False(imported.Value!.IsConfirmedFullImage);

            // Same length, one byte changed after listing: only the hash can catch it.
            var copy = imported.Value.Images[0].Path;
            // Overwrites the first zero byte with 0xFF and leaves the length unchanged.
            await using (var stream = new FileStream(copy, FileMode.Open))
                stream.WriteByte(0xFF);
            Assert.Equal("firmware_integrity_failed", (await repository.ValidateAsync(imported.Value, CancellationToken.None)).ErrorCode);
        }
        finally
        {
            Directory.Delete(appData, recursive: true);
        }
    }

    private static void WriteRemotePackage(string appData, string id, byte[] firmware, bool damaged)
    {
        // Writes the layout the repository reads: Firmware/Remote/remote-<id>/ containing
        // firmware.bin and release.json.
        var directory = Path.Combine(appData, "Firmware", "Remote", "remote-" + id);
        Directory.CreateDirectory(directory);
        File.WriteAllBytes(Path.Combine(directory, "firmware.bin"), firmware);
        // When damaged, the hash is taken over a single zero byte instead of the firmware, so the
        // size still matches but the hash does not.
        var sha = Convert.ToHexStringLower(SHA256.HashData(damaged ? [0] : firmware));
        File.WriteAllText(Path.Combine(directory, "release.json"), JsonSerializer.Serialize(new { Id = id, Version = "1.1.0", Model = "ESP32", SizeBytes = firmware.Length, Sha256 = sha }));
    }
}
