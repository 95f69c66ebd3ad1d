/*
 * Resolves the bundled esptool executable under the app base directory from the running OS and
 * process architecture, throwing rather than returning a path that does not exist.
 */
using System.Runtime.InteropServices;

namespace VelreLor.Services;

public sealed class EspToolLocator(string appBaseDirectory) : IEspToolLocator
{
    public const string Version = "5.3.0";

    public string GetExecutablePath()
    {
        // Any OS other than Windows or Linux maps to macos.
        var system = OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsLinux() ? "linux" : "macos";
        var platform = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.Arm64 => $"{system}-arm64",
            Architecture.X64 => $"{system}-x64",
            _ => throw new PlatformNotSupportedException($"No esptool helper is bundled for {RuntimeInformation.ProcessArchitecture}."),
        };

        // On Windows x64 this gives Tools/esptool/5.3.0/windows-x64/esptool.exe.
        var path = Path.Combine(appBaseDirectory, "Tools", "esptool", Version, platform,
            OperatingSystem.IsWindows() ? "esptool.exe" : "esptool");
        if (!File.Exists(path)) throw new FileNotFoundException("The bundled esptool helper is missing.", path);
        return path;
    }
}
