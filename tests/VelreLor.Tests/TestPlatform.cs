using System.Net;
using System.Net.Sockets;
using VelreLor.Stubs;

namespace VelreLor.Tests;

/// <summary>
/// Installs the Mac Catalyst platform stand-in once for the test run, with its own app data folder,
/// and hands out fresh temporary folders.
/// </summary>
public static class TestPlatform
{
    public static readonly string AppDataDirectory = Path.Combine(Path.GetTempPath(), "velrelor-tests-" + Environment.ProcessId);

    /// <summary>Tests that sign in share the one session store of the process, so they run one at a time.</summary>
    public const string SessionCollection = "App session";

    public static void Install() => MacCatalystPlatform.Install(AppDataDirectory);

    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "velrelor-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Removes a test folder and the flash files the esptool stand-in keeps for ports inside it
    /// (it names each after the port path).
    /// </summary>
    public static void DeleteFolderAndFlash(string folder)
    {
        Directory.Delete(folder, recursive: true);
        var standIn = Environment.GetEnvironmentVariable("ESPTOOL_STANDIN_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Path.GetTempPath(), "esptool-standin");
        if (!Directory.Exists(standIn)) return;
        foreach (var file in Directory.GetFiles(standIn, "*" + Path.GetFileName(folder).Replace('-', '_') + "*"))
            File.Delete(file);
    }

    /// <summary>A loopback port that nothing listens on.</summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
