using System.Globalization;
using System.Text.RegularExpressions;

namespace VelreLor.Services;

/// <summary>
/// Reads what esptool prints (v5 wording, and v4 where it differs). The patterns are not anchored
/// at line starts, so colour codes esptool adds on a smart terminal do not hide a match.
/// </summary>
public static partial class EspToolOutputParser
{
    public const string VerifiedLine = "Hash of data verified.";

    /// <summary>
    /// Keeps the vendor part (first three octets) and hides the device part, so
    /// 24:0a:c4:12:34:56 shows as 24:0a:c4:XX:XX:XX; anything that is not a MAC comes back unchanged.
    /// </summary>
    public static string MaskMac(string mac) =>
        MacRegex().IsMatch(mac) ? mac[..8] + ":XX:XX:XX" : mac;

    /// <summary>
    /// v5 "Chip type:          ESP32-D0WD-V3 (revision v3.1)" or v4 "Chip is ESP32-D0WD-V3 (revision v3.1)".
    /// </summary>
    public static string? Chip(string output)
    {
        var match = ChipRegex().Match(output);
        return match.Success ? match.Groups["chip"].Value.Trim() : null;
    }

    public static string? MacAddress(string output)
    {
        var match = MacLineRegex().Match(output);
        return match.Success ? match.Groups["mac"].Value.ToLowerInvariant() : null;
    }

    /// <summary>
    /// "Detected flash size: 4MB" in bytes (KB and MB are binary units, as esptool means them).
    /// </summary>
    public static long? FlashSizeBytes(string output)
    {
        var match = FlashSizeRegex().Match(output);
        if (!match.Success)
        {
            return null;
        }

        var value = long.Parse(match.Groups["value"].Value, CultureInfo.InvariantCulture);
        return match.Groups["unit"].Value.Equals("MB", StringComparison.OrdinalIgnoreCase)
            ? value * 1024 * 1024
            : value * 1024;
    }

    /// <summary>
    /// The fraction (0 to 1) of a progress line: v5 "... 34.5% ..." or v4 "(34 %)"; null when the
    /// line carries no percentage.
    /// </summary>
    public static double? ProgressFraction(string line)
    {
        var match = PercentRegex().Match(line);
        return match.Success
            ? Math.Clamp(double.Parse(match.Groups["value"].Value, CultureInfo.InvariantCulture) / 100, 0, 1)
            : null;
    }

    /// <summary>
    /// esptool prints "Hash of data verified." once for each image it wrote and checked.
    /// </summary>
    public static int VerifiedCount(string output) =>
        Regex.Matches(output, Regex.Escape(VerifiedLine)).Count;

    /// <summary>
    /// The error code for esptool's fatal error, read from the text after "A fatal error occurred"
    /// (the errno may sit on the next line); null when there is no fatal error or no known errno.
    /// </summary>
    public static string? ErrorCode(string output)
    {
        var start = output.IndexOf("A fatal error occurred", StringComparison.Ordinal);
        if (start < 0)
        {
            return null;
        }

        var fatal = output[start..];
        if (fatal.Contains("[Errno 16]", StringComparison.Ordinal))
        {
            return "port_busy";
        }

        if (fatal.Contains("[Errno 13]", StringComparison.Ordinal))
        {
            return "port_permission_denied";
        }

        return fatal.Contains("[Errno 2]", StringComparison.Ordinal) ? "port_not_found" : null;
    }

    [GeneratedRegex(@"^[0-9A-Fa-f]{2}(:[0-9A-Fa-f]{2}){5}$")]
    private static partial Regex MacRegex();

    [GeneratedRegex(@"(?:Chip type:|Chip is)[ \t]*(?<chip>[^\r\n\x1B]+)")]
    private static partial Regex ChipRegex();

    [GeneratedRegex(@"\bMAC:[ \t]*(?<mac>[0-9A-Fa-f]{2}(?::[0-9A-Fa-f]{2}){5})\b")]
    private static partial Regex MacLineRegex();

    [GeneratedRegex(@"Detected flash size:[ \t]*(?<value>\d+)[ \t]*(?<unit>[KM]B)", RegexOptions.IgnoreCase)]
    private static partial Regex FlashSizeRegex();

    [GeneratedRegex(@"(?<value>\d+(?:\.\d+)?)[ \t]?%")]
    private static partial Regex PercentRegex();
}
