using System.ComponentModel;
using System.Diagnostics;
using VelreLor.Models;
using VelreLor.Services;
using DeviceInfo = VelreLor.Models.DeviceInfo;

namespace VelreLor.Tests;

/// <summary>
/// J5-J7 through EspToolService, the real runner and locator, and the bundled esptool stand-in.
/// Each test gets its own port file, so its flash file in the stand-in's folder is its own.
/// </summary>
public sealed class EspToolTests : IDisposable
{
    private readonly string _folder = TestPlatform.NewFolder();
    private readonly string _port;
    /// <summary>
    /// Each test gets a fresh service, since xUnit creates a new instance of the class for every
    /// test.
    /// </summary>
    private readonly EspToolService _service = new(new EspToolProcessRunner(), new EspToolLocator(AppContext.BaseDirectory));

    public EspToolTests()
    {
        // An empty file that stands in for the port; probes of any other path fail, as
        // MissingPortFailsWithCodeAndDiagnostic shows.
        _port = Path.Combine(_folder, "cu.usbserial-0001");
        File.WriteAllText(_port, "");
    }

    public void Dispose() => TestPlatform.DeleteFolderAndFlash(_folder);

    [Fact]
    public async Task ProbeReportsChipMacFlashSizeAndBaud()
    {
        var result = await _service.ProbeAsync(new SerialDevice(_port, 0x10C4, 0xEA60, "CP2102"), new Recorder(), CancellationToken.None);

        Assert.True(result.IsSuccess, result.ErrorCode + " " + result.Diagnostic);
        Assert.Equal("ESP32-D0WD-V3 (revision v3.1)", result.Value!.Chip);
        // The first three bytes are fixed and the last three are lower-case hex pairs, so each run
        // may report a different MAC.
        Assert.Matches("^24:0a:c4(:[0-9a-f]{2}){3}$", result.Value.MacAddress);
        // 4 * 1024 * 1024 is 4,194,304 bytes.
        Assert.Equal(4 * 1024 * 1024, result.Value.FlashSizeBytes);
        Assert.Equal(115200, result.Value.BaudRate);
        // The helper is the build for the system the app runs on.
        Assert.Contains(OperatingSystem.IsLinux() ? "linux-" : "macos-", new EspToolLocator(AppContext.BaseDirectory).GetExecutablePath());
    }

    [Fact]
    public async Task WrittenPackageIsReadBackAtItsOffsets()
    {
        // The write and the read both take their port, flash size and baud from this probed
        // DeviceInfo.
        var device = (await _service.ProbeAsync(new SerialDevice(_port, null, null, "port"), new Recorder(), CancellationToken.None)).Value!;
        // Different seeds give the two images different bytes, so an image written at the other's
        // offset would fail the comparisons below. The app image is 70,000 bytes at 0x10000, so it
        // ends at byte 135,536, well inside 4 MiB.
        var support = Image(0x1000, 300, 1);
        var app = Image(0x10000, 70_000, 2);
        var package = new FirmwarePackage("p", "P", "1.0", "ESP32", false, true, [support, app]);
        var writeProgress = new Recorder();

        var written = await _service.WriteFirmwareAsync(device, package, writeProgress, CancellationToken.None);

        Assert.True(written.IsSuccess, written.ErrorCode + " " + written.Diagnostic);
        // The stand-in redraws its bar with '\r' on one line, so the second image's intermediate
        // fractions arrive one by one only when the runner splits on it.
        Assert.True(writeProgress.Items.Count(p => p.Stage == FlashStage.Writing && p.Fraction is > 0.5 and < 1) >= 3);
        // Distinct keeps the order in which stages first appear, so this checks both which stages
        // were reported and the order they came in.
        Assert.Equal(
            [FlashStage.Connecting, FlashStage.Erasing, FlashStage.Writing, FlashStage.Verifying, FlashStage.Resetting, FlashStage.Completed],
            writeProgress.Items.Select(p => p.Stage).Distinct());

        var backup = Path.Combine(_folder, "backup.bin");
        var readProgress = new Recorder();
        var read = await _service.ReadFlashAsync(device, backup, readProgress, CancellationToken.None);

        Assert.True(read.IsSuccess, read.ErrorCode + " " + read.Diagnostic);
        Assert.Contains(readProgress.Items, p => p.Stage == FlashStage.Reading && p.Fraction is > 0 and < 1);
        var flash = File.ReadAllBytes(backup);
        // The backup holds the whole flash, not just the regions that were written.
        Assert.Equal(device.FlashSizeBytes, flash.Length);
        Assert.Equal(File.ReadAllBytes(support.Path), flash[0x1000..(0x1000 + 300)]);
        Assert.Equal(File.ReadAllBytes(app.Path), flash[0x10000..(0x10000 + 70_000)]);
        // The 4,096 bytes before the first image were never written and must read back as 0xFF.
        Assert.All(flash[..0x1000], b => Assert.Equal(0xFF, b));
    }

    [Fact]
    public async Task MissingPortFailsWithCodeAndDiagnostic()
    {
        // The "-gone" suffix names a port that does not exist.
        var result = await _service.ProbeAsync(new SerialDevice(_port + "-gone", null, null, "gone"), new Recorder(), CancellationToken.None);

        Assert.Equal("port_not_found", result.ErrorCode);
        Assert.Contains("[Errno 2] No such file or directory", result.Diagnostic);
    }

    [Fact]
    public async Task FailuresMapToTheCodesThePageShows()
    {
        var device = new DeviceInfo(new SerialDevice("/dev/cu.x", null, null, "x"), "ESP32", 4096, "24:0a:c4:00:00:01", 115200);
        var twoImages = new FirmwarePackage("p", "P", "1", "ESP32", false, true, [Image(0x1000, 4, 1), Image(0x10000, 4, 2)]);
        // A package not confirmed as a full image, with one image at offset 0; it must be refused
        // before esptool runs.
        var unconfirmedAtZero = twoImages with { IsConfirmedFullImage = false, Images = [Image(0x0, 4, 3)] };

        // Returns only the error code and uses a locator that reports "/helper" unless a test
        // passes another.
        async Task<string?> Write(FakeRunner runner, FirmwarePackage package, IEspToolLocator? locator = null) =>
            (await new EspToolService(runner, locator ?? new FakeLocator("/helper")).WriteFirmwareAsync(device, package, new Recorder(), CancellationToken.None)).ErrorCode;

        var untouched = new FakeRunner(_ => new ProcessRunResult(0, "", false));
        Assert.Equal("unconfirmed_full_image", await Write(untouched, unconfirmedAtZero));
        Assert.Empty(untouched.Calls);

        // Exit code 0 with two writes but only one verified hash gives verification_missing,
        // because a clean exit alone does not count as success.
        var oneVerified = new FakeRunner(_ => new ProcessRunResult(0, "Wrote 4 bytes\nHash of data verified.\nWrote 4 bytes", false));
        Assert.Equal("verification_missing", await Write(oneVerified, twoImages));
        // Image rebuilds the same files, since their names come from the offset and their bytes
        // from the seed, so these paths match the ones that were passed in. Offsets are written in
        // hex, each followed by its image path.
        Assert.Equal(["--port", "/dev/cu.x", "--baud", "115200", "write-flash", "0x1000", Image(0x1000, 4, 1).Path, "0x10000", Image(0x10000, 4, 2).Path], oneVerified.Calls.Single());

        Assert.Equal("port_busy", await Write(new FakeRunner(_ => new ProcessRunResult(2, "A fatal error occurred: Could not open /dev/cu.x, the port is busy or doesn't exist.\n([Errno 16] Resource busy: '/dev/cu.x')", false)), twoImages));
        Assert.Equal("esptool_failed", await Write(new FakeRunner(_ => new ProcessRunResult(2, "A fatal error occurred: Failed to connect to ESP32: No serial data received.", false)), twoImages));
        // A timed-out run maps to timeout, whatever its exit code and output.
        Assert.Equal("timeout", await Write(new FakeRunner(_ => new ProcessRunResult(-1, "Connecting....", true)), twoImages));
        Assert.Equal("cancelled", await Write(new FakeRunner(_ => throw new OperationCanceledException()), twoImages));
        // An Exec format error while starting the helper maps to helper_architecture, which is a
        // different code from helper_missing below, where the locator finds no helper at all.
        Assert.Equal("helper_architecture", await Write(new FakeRunner(_ => throw new Win32Exception(8, "An error occurred trying to start process '/helper'. Exec format error")), twoImages));
        Assert.Equal("helper_missing", await Write(untouched, twoImages, new FakeLocator(null)));
    }

    [Fact]
    public async Task RunnerSplitsOnCarriageReturnAndKillsTheTreeOnTimeout()
    {
        var lines = new List<string>();
        var clock = Stopwatch.StartNew();

        // The shell prints "a\n", then " 10%\r" and " 20%\r", then "err" on stderr, and then
        // sleeps 30 s against a 1 s timeout; "%%" in printf prints a single "%".
        var result = await new EspToolProcessRunner().RunAsync("/bin/sh", ["-c", "printf 'a\\n 10%%\\r 20%%\\r'; echo err >&2; sleep 30"], TimeSpan.FromSeconds(1), lines.Add, CancellationToken.None);

        Assert.True(result.TimedOut);
        // The bound is below the 30 s sleep, so the run must end by killing the processes rather
        // than waiting for them to finish.
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20));
        // The lines are sorted because stdout and stderr arrive with no fixed interleaving; in
        // ordinal order the space in " 10%" comes before 'a' and 'e'.
        Assert.Equal([" 10%", " 20%", "a", "err"], lines.Order(StringComparer.Ordinal));
        // Output must split on '\n' into exactly four parts, matching the four lines passed to the
        // callback.
        Assert.Equal(4, result.Output.Split('\n').Length);
    }

    [Fact]
    public void ParserReadsV4AndV5Output()
    {
        // v5 prints the MAC in upper case and the size as "4MB", which should read back as
        // lower-case hex and 4,194,304; the v4 size "512KB" should give 524,288.
        const string v5 = "Chip type:          ESP32-D0WD-V3 (revision v3.1)\nMAC:                24:0A:C4:12:34:56\nDetected flash size: 4MB";
        const string v4 = "Chip is ESP32-D0WD (revision v1.0)\nMAC: 24:0a:c4:ab:cd:ef\nDetected flash size: 512KB";
        Assert.Equal(("ESP32-D0WD-V3 (revision v3.1)", "24:0a:c4:12:34:56", 4L * 1024 * 1024),
            (EspToolOutputParser.Chip(v5), EspToolOutputParser.MacAddress(v5), EspToolOutputParser.FlashSizeBytes(v5)));
        Assert.Equal(("ESP32-D0WD (revision v1.0)", "24:0a:c4:ab:cd:ef", 512L * 1024),
            (EspToolOutputParser.Chip(v4), EspToolOutputParser.MacAddress(v4), EspToolOutputParser.FlashSizeBytes(v4)));
        // A flash header line with no size in it gives null rather than zero.
        Assert.Null(EspToolOutputParser.FlashSizeBytes("Flash Memory Information:"));

        // "34.5%" gives 0.345 and "(34 %)" gives 0.34, each compared to six decimal places.
        Assert.Equal(0.345, EspToolOutputParser.ProgressFraction("Writing at 0x00010000 [==>   ]  34.5% 1234/5678 bytes...")!.Value, 6);
        Assert.Equal(0.34, EspToolOutputParser.ProgressFraction("Writing at 0x00010000... (34 %)")!.Value, 6);
        Assert.Null(EspToolOutputParser.ProgressFraction("Wrote 1024 bytes at 0x00010000"));
        Assert.Equal(2, EspToolOutputParser.VerifiedCount("Hash of data verified.\nx\nHash of data verified."));

        Assert.Equal("port_busy", EspToolOutputParser.ErrorCode("A fatal error occurred: Could not open /dev/x\n[Errno 16] Resource busy"));
        Assert.Equal("port_permission_denied", EspToolOutputParser.ErrorCode("A fatal error occurred: [Errno 13] Permission denied: '/dev/x'"));
        Assert.Equal("port_not_found", EspToolOutputParser.ErrorCode("A fatal error occurred: Could not open /dev/x.\n([Errno 2] No such file or directory: '/dev/x')"));
        // The same errno text, but without the fatal-error and could-not-open wording, gives no
        // code.
        Assert.Null(EspToolOutputParser.ErrorCode("[Errno 2] No such file or directory: 'image.bin'"));

        // The last three bytes are masked, and text that is not a MAC comes back unchanged.
        Assert.Equal("24:0a:c4:XX:XX:XX", EspToolOutputParser.MaskMac("24:0a:c4:12:34:56"));
        Assert.Equal("unknown", EspToolOutputParser.MaskMac("unknown"));
    }

    /// <summary>
    /// The file name comes from the hex offset, so a second call with the same offset overwrites
    /// the same file with the same seeded bytes.
    /// </summary>
    private FirmwareImage Image(long offset, int size, byte seed)
    {
        var path = Path.Combine(_folder, $"image-{offset:X}.bin");
        var bytes = new byte[size];
        new Random(seed).NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        return new FirmwareImage(path, offset, size, "");
    }

    private sealed class Recorder : IProgress<FlashProgress>
    {
        public List<FlashProgress> Items { get; } = [];

        public void Report(FlashProgress value)
        {
            // Locks because Report may be called from more than one thread.
            lock (Items)
            {
                Items.Add(value);
            }
        }
    }

    private sealed class FakeLocator(string? path) : IEspToolLocator
    {
        public string? GetExecutablePath() => path;
    }

    private sealed class FakeRunner(Func<IReadOnlyList<string>, ProcessRunResult> answer) : IProcessRunner
    {
        public List<IReadOnlyList<string>> Calls { get; } = [];

        public Task<ProcessRunResult> RunAsync(string executable, IReadOnlyList<string> arguments, TimeSpan timeout, Action<string>? onLine, CancellationToken cancellationToken)
        {
            Calls.Add(arguments);
            // answer runs before Task.FromResult, so an answer that throws makes RunAsync itself
            // throw rather than return a faulted task.
            return Task.FromResult(answer(arguments));
        }
    }
}
