using VelreLor.Stubs;

namespace VelreLor.Tests;

/// <summary>
/// Installs the Mac Catalyst platform stand-in once for the test run, with its own app data folder,
/// and hands out fresh temporary folders.
/// </summary>
public static class TestPlatform
{
    public static readonly string AppDataDirectory = Path.Combine(Path.GetTempPath(), "velrelor-tests-" + Environment.ProcessId);

    public static void Install() => MacCatalystPlatform.Install(AppDataDirectory);

    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "velrelor-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }
}
