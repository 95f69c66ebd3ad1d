using System.ComponentModel;
using System.Globalization;
using VelreLor.Models;
using DeviceInfo = VelreLor.Models.DeviceInfo;

namespace VelreLor.Services;

/// <summary>
/// Probes, reads and writes the grill's flash with the bundled esptool helper. Every failure comes
/// back as a result with an error code and esptool's output as the diagnostic; nothing throws.
/// </summary>
public sealed class EspToolService(IProcessRunner runner, IEspToolLocator locator) : IEspToolService
{
    /// <summary>
    /// The ROM loader's own rate, which every USB serial bridge on these grills carries reliably.
    /// </summary>
    private const int BaudRate = 115200;

    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Reading 4 MiB at 115200 baud takes about six minutes.
    /// </summary>
    private static readonly TimeSpan ReadTimeout = TimeSpan.FromMinutes(12);

    /// <summary>
    /// Writes are compressed, so even a full 4 MiB image finishes well within this.
    /// </summary>
    private static readonly TimeSpan WriteTimeout = TimeSpan.FromMinutes(8);

    public async Task<OperationResult<DeviceInfo>> ProbeAsync(SerialDevice device, IProgress<FlashProgress> progress, CancellationToken cancellationToken)
    {
        progress.Report(new FlashProgress(FlashStage.Connecting, null, "Connecting to " + device.PortName));
        var run = await RunAsync(
            [.. PortArguments(device.PortName), "flash-id"],
            ProbeTimeout,
            line =>
            {
                if (line.StartsWith("Detected flash size", StringComparison.Ordinal) || line.StartsWith("Chip", StringComparison.Ordinal))
                {
                    progress.Report(new FlashProgress(FlashStage.Probing, null, line));
                }
            },
            cancellationToken);
        if (!run.IsSuccess)
        {
            return OperationResult<DeviceInfo>.Failure(run.ErrorCode!, run.Diagnostic);
        }

        var output = run.Value!.Output;
        var chip = EspToolOutputParser.Chip(output);
        var mac = EspToolOutputParser.MacAddress(output);
        var flashSize = EspToolOutputParser.FlashSizeBytes(output);
        if (chip is null || mac is null || flashSize is null)
        {
            return OperationResult<DeviceInfo>.Failure("probe_incomplete", output);
        }

        return OperationResult<DeviceInfo>.Success(new DeviceInfo(device, chip, flashSize.Value, mac, BaudRate), output);
    }

    public async Task<OperationResult> ReadFlashAsync(DeviceInfo device, string destinationPath, IProgress<FlashProgress> progress, CancellationToken cancellationToken)
    {
        progress.Report(new FlashProgress(FlashStage.Connecting, null, "Connecting to " + device.SerialDevice.PortName));
        var run = await RunAsync(
            [.. PortArguments(device.SerialDevice.PortName), "read-flash", "0", device.FlashSizeBytes.ToString(CultureInfo.InvariantCulture), destinationPath],
            ReadTimeout,
            line =>
            {
                if (EspToolOutputParser.ProgressFraction(line) is { } fraction)
                {
                    progress.Report(new FlashProgress(FlashStage.Reading, fraction, line.Trim()));
                }
            },
            cancellationToken);
        if (!run.IsSuccess)
        {
            return OperationResult.Failure(run.ErrorCode!, run.Diagnostic);
        }

        // A short file means the read stopped early even though esptool exited cleanly.
        var length = File.Exists(destinationPath) ? new FileInfo(destinationPath).Length : 0;
        if (length != device.FlashSizeBytes)
        {
            return OperationResult.Failure("backup_size_mismatch", $"Expected {device.FlashSizeBytes} bytes, the file holds {length}.\n{run.Value!.Output}");
        }

        return OperationResult.Success(run.Value!.Output);
    }

    public async Task<OperationResult> WriteFirmwareAsync(DeviceInfo device, FirmwarePackage package, IProgress<FlashProgress> progress, CancellationToken cancellationToken)
    {
        // Offset 0x0 overwrites the bootloader area, so only an image known to be a whole flash
        // image may go there; the helper is not started otherwise.
        if (!package.IsConfirmedFullImage && package.Images.Any(image => image.Offset == 0))
        {
            return OperationResult.Failure("unconfirmed_full_image", $"Package {package.Id} has an image at 0x0 that is not confirmed as a full image.");
        }

        var arguments = new List<string>(PortArguments(device.SerialDevice.PortName)) { "write-flash" };
        foreach (var image in package.Images)
        {
            arguments.Add("0x" + image.Offset.ToString("X", CultureInfo.InvariantCulture));
            arguments.Add(image.Path);
        }

        progress.Report(new FlashProgress(FlashStage.Connecting, null, "Connecting to " + device.SerialDevice.PortName));
        var imagesWritten = 0;
        var run = await RunAsync(
            arguments,
            WriteTimeout,
            line =>
            {
                // One bar runs per image, so the overall fraction adds the images already written.
                if (line.StartsWith("Wrote ", StringComparison.Ordinal))
                {
                    imagesWritten++;
                    progress.Report(new FlashProgress(FlashStage.Writing, (double)imagesWritten / package.Images.Count, line));
                }
                else if (line.StartsWith("Flash will be erased", StringComparison.Ordinal))
                {
                    progress.Report(new FlashProgress(FlashStage.Erasing, null, line));
                }
                else if (EspToolOutputParser.ProgressFraction(line) is { } fraction)
                {
                    progress.Report(new FlashProgress(FlashStage.Writing, (imagesWritten + fraction) / package.Images.Count, line.Trim()));
                }
                else if (line.Contains(EspToolOutputParser.VerifiedLine, StringComparison.Ordinal))
                {
                    progress.Report(new FlashProgress(FlashStage.Verifying, null, line));
                }
                else if (line.StartsWith("Hard resetting", StringComparison.Ordinal))
                {
                    progress.Report(new FlashProgress(FlashStage.Resetting, null, line));
                }
            },
            cancellationToken);
        if (!run.IsSuccess)
        {
            return OperationResult.Failure(run.ErrorCode!, run.Diagnostic);
        }

        var output = run.Value!.Output;
        if (EspToolOutputParser.VerifiedCount(output) != package.Images.Count)
        {
            return OperationResult.Failure("verification_missing", output);
        }

        progress.Report(new FlashProgress(FlashStage.Completed, 1, "Firmware written and verified."));
        return OperationResult.Success(output);
    }

    private static string[] PortArguments(string port) =>
        ["--port", port, "--baud", BaudRate.ToString(CultureInfo.InvariantCulture)];

    /// <summary>
    /// Finds and runs the helper, and maps every way it can fail to an error code.
    /// </summary>
    private async Task<OperationResult<ProcessRunResult>> RunAsync(IReadOnlyList<string> arguments, TimeSpan timeout, Action<string> onLine, CancellationToken cancellationToken)
    {
        try
        {
            var executable = locator.GetExecutablePath();
            if (executable is null)
            {
                return OperationResult<ProcessRunResult>.Failure("helper_missing", "The bundled esptool helper was not found.");
            }

            var run = await runner.RunAsync(executable, arguments, timeout, onLine, cancellationToken);
            if (run.TimedOut)
            {
                return OperationResult<ProcessRunResult>.Failure("timeout", run.Output);
            }

            if (run.ExitCode != 0)
            {
                return OperationResult<ProcessRunResult>.Failure(EspToolOutputParser.ErrorCode(run.Output) ?? "esptool_failed", run.Output);
            }

            return OperationResult<ProcessRunResult>.Success(run);
        }
        catch (OperationCanceledException)
        {
            return OperationResult<ProcessRunResult>.Failure("cancelled", "The operation was cancelled.");
        }
        catch (FileNotFoundException exception)
        {
            return OperationResult<ProcessRunResult>.Failure("helper_missing", exception.Message + " " + exception.FileName);
        }
        catch (PlatformNotSupportedException exception)
        {
            return OperationResult<ProcessRunResult>.Failure("helper_architecture", exception.Message);
        }
        catch (Win32Exception exception) when (exception.Message.Contains("Exec format error", StringComparison.OrdinalIgnoreCase)
            || exception.Message.Contains("Bad CPU type", StringComparison.OrdinalIgnoreCase))
        {
            // The OS refused to load the helper (ENOEXEC, or EBADARCH on macOS): it was built for
            // another processor.
            return OperationResult<ProcessRunResult>.Failure("helper_architecture", exception.Message);
        }
        catch (Exception exception)
        {
            return OperationResult<ProcessRunResult>.Failure("esptool_failed", exception.ToString());
        }
    }
}
