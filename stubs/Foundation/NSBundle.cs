// Stand-in for macOS Foundation's NSBundle, compiled only into the plain net10.0 build: the
// program's output folder plays the app bundle's resource folder (Firmware/, Legal/, Tools/).
namespace Foundation;

public sealed class NSBundle
{
    public static NSBundle MainBundle { get; } = new();

    public string? ResourcePath => AppContext.BaseDirectory;
}
