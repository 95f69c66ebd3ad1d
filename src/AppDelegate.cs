/*
 * Hands iOS app startup to the shared MauiProgram builder.
 */
namespace VelreLor;

using Foundation;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
