/*
 * Polls the /dev directory and the ioreg tool once a second to build a map of serial callout ports
 * keyed by path, and streams the differences between successive maps as change events.
 * SnapshotAsync first lists /dev/cu.* entries that pass IsRelevantPort, each with only a display
 * name. It then overlays every ioreg block whose callout path passes the same filter, adding USB
 * vendor and product ids and a description; Property and HexOrDecimalProperty pull single values
 * out of one block. WatchAsync keeps the previous map and compares each new snapshot against it
 * until the token is cancelled.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using VelreLor.Models;

namespace VelreLor.Services;

public sealed partial class SerialDeviceDiscovery : ISerialDeviceDiscovery
{
    public async IAsyncEnumerable<SerialDeviceChange> WatchAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Ordinal keys, so two paths that differ only in case count as separate ports.
        var currentDevices = new Dictionary<string, SerialDevice>(StringComparer.Ordinal);
        var hasEmitted = false;

        while (!cancellationToken.IsCancellationRequested)
        {
            var snapshot = await SnapshotAsync(cancellationToken);

            foreach (var device in snapshot.Values)
            {
                // The first pass reports every port as Initial; later passes report only paths
                // not seen before, as Connected.
                if (!hasEmitted || !currentDevices.ContainsKey(device.PortName))
                {
                    yield return new SerialDeviceChange(
                        hasEmitted ? SerialDeviceChangeKind.Connected : SerialDeviceChangeKind.Initial,
                        device);
                }
            }

            // Removals are computed against the previous map only after the first pass; e.g.
            // previous {a, b} and snapshot {b, c} yield Connected c, then Disconnected a.
            if (hasEmitted)
            {
                foreach (var device in currentDevices.Values)
                {
                    if (!snapshot.ContainsKey(device.PortName))
                    {
                        yield return new SerialDeviceChange(SerialDeviceChangeKind.Disconnected, device);
                    }
                }
            }

            hasEmitted = true;
            // The map is replaced, not merged, so a port missing from a single poll is reported
            // Disconnected and then Connected again when it returns.
            currentDevices = snapshot;
            // Cancellation during the delay throws out of the enumerator instead of waiting for
            // the loop condition.
            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
        }
    }

    private static async Task<Dictionary<string, SerialDevice>> SnapshotAsync(CancellationToken cancellationToken)
    {
        var result = new Dictionary<string, SerialDevice>(StringComparer.Ordinal);

        // The directory listing runs first so ports still get an entry when ioreg fails or reports
        // nothing.
        foreach (var path in Directory.EnumerateFiles("/dev", "cu.*"))
        {
            if (!IsRelevantPort(path))
            {
                continue;
            }

            // Vendor and product stay null unless a matching ioreg block overwrites this entry
            // below.
            result[path] = new SerialDevice(path, null, null, FriendlyPortName(path));
        }

        // IOKit provides the USB vendor/product identifiers that POSIX tty paths do not.
        var info = new ProcessStartInfo
        {
            FileName = "/usr/sbin/ioreg",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // Asks ioreg for objects of class IOSerialBSDClient with their properties, with output
        // width unlimited so long property lines are not cut.
        foreach (var argument in new[] { "-r", "-c", "IOSerialBSDClient", "-l", "-w", "0" })
        {
            info.ArgumentList.Add(argument);
        }

        try
        {
            using var process = Process.Start(info);
            if (process is null)
            {
                return result;
            }

            // Both streams are drained concurrently before waiting for exit, so the child cannot
            // stall on a full pipe buffer.
            var outputTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var errorTask = process.StandardError.ReadToEndAsync(cancellationToken);
            await process.WaitForExitAsync(cancellationToken);
            var output = await outputTask;
            await errorTask;

            // Each match is one "+-o " node line plus everything up to the next such line or the
            // end of output.
            foreach (Match block in SerialBlockRegex().Matches(output))
            {
                var text = block.Value;
                var path = Property(text, "IOCalloutDevice");
                if (path is null || !IsRelevantPort(path))
                {
                    continue;
                }

                var vendorId = HexOrDecimalProperty(text, "idVendor");
                var productId = HexOrDecimalProperty(text, "idProduct");
                // Description preference: USB product name, then the tty device name, then the
                // name built from the path.
                var description = Property(text, "USB Product Name")
                    ?? Property(text, "IOTTYDevice")
                    ?? FriendlyPortName(path);

                // Replaces the directory-only entry for the same path, and also adds relevant
                // ports the listing did not return.
                result[path] = new SerialDevice(path, vendorId, productId, description);
            }
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
        }

        // Any failure other than the caller's cancellation is swallowed, so the result keeps
        // whatever entries were gathered before it; caller cancellation propagates.
        return result;
    }

    /// <summary>
    /// Accepts only callout devices and drops the named system ports by case-insensitive substring.
    /// </summary>
    private static bool IsRelevantPort(string path) =>
        path.StartsWith("/dev/cu.", StringComparison.Ordinal)
        && !path.Contains("Bluetooth-Incoming-Port", StringComparison.OrdinalIgnoreCase)
        && !path.Contains("debug-console", StringComparison.OrdinalIgnoreCase)
        && !path.Contains("wlan-debug", StringComparison.OrdinalIgnoreCase);

    private static string FriendlyPortName(string path)
    {
        if (path.Contains("usbserial", StringComparison.OrdinalIgnoreCase)
            || path.Contains("SLAB_USBtoUART", StringComparison.OrdinalIgnoreCase))
        {
            return "Silicon Labs USB serial — " + Path.GetFileName(path);
        }

        return Path.GetFileName(path);
    }

    private static string? Property(string block, string name)
    {
        // Takes the first quoted value for the key in the block; an empty quoted value does not
        // match and gives null.
        var match = Regex.Match(block, "\"" + Regex.Escape(name) + "\"\\s*=\\s*\"(?<value>[^\"]+)\"");
        return match.Success ? match.Groups["value"].Value : null;
    }

    private static int? HexOrDecimalProperty(string block, string name)
    {
        // Accepts either a 0x hex literal or plain digits; e.g. 0x1a parses base 16 to 26, and 26
        // parses as decimal to 26.
        var match = Regex.Match(block, "\"" + Regex.Escape(name) + "\"\\s*=\\s*(?<value>0x[0-9a-fA-F]+|\\d+)");
        if (!match.Success)
        {
            return null;
        }

        var value = match.Groups["value"].Value;
        // A value too large for the parse throws, and the catch in SnapshotAsync absorbs it.
        return value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? Convert.ToInt32(value[2..], 16)
            : int.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// m lets ^ match at each line start, s lets . cross newlines, and the lazy match stops at the
    /// next node line or \z.
    /// </summary>
    [GeneratedRegex(@"(?ms)^\+-o .*?(?=^\+-o |\z)")]
    private static partial Regex SerialBlockRegex();
}
