/*
 * Builds the MAUI app, registering fonts and then the app's services as singletons, so each is
 * created once, on first resolution. The bundle resource path is read once and handed to the
 * esptool locator and both firmware services. One HttpClient is shared by the API client and the
 * remote firmware service.
 */
using Microsoft.Extensions.Logging;
using VelreLor.Services;

namespace VelreLor;

public static class MauiProgram
{
    private const string ApiBaseUrl = "https://api.grill-service.example/api/";
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        // Fails at startup if the bundle has no resource path, rather than letting services
        // receive a null path.
        var resourcePath = Foundation.NSBundle.MainBundle.ResourcePath
            ?? throw new InvalidOperationException("The app resource path is unavailable.");
        builder.Services.AddSingleton<ISerialDeviceDiscovery, SerialDeviceDiscovery>();
        builder.Services.AddSingleton<IProcessRunner, EspToolProcessRunner>();
        builder.Services.AddSingleton<IEspToolLocator>(_ => new EspToolLocator(resourcePath));
        builder.Services.AddSingleton<IEspToolService, EspToolService>();
        // Uses the bundled Firmware folder together with the writable app data directory.
        builder.Services.AddSingleton<IFirmwareRepository>(_ => new FirmwareRepository(Path.Combine(resourcePath, "Firmware"), FileSystem.AppDataDirectory));
        builder.Services.AddSingleton<IAppSessionStore, AppSessionStore>();
        // The trailing slash on the base address keeps the api segment when relative request paths
        // are combined with it.
        builder.Services.AddSingleton<HttpClient>(_ => new HttpClient { BaseAddress = new Uri(ApiBaseUrl), Timeout = TimeSpan.FromSeconds(60) });
        builder.Services.AddSingleton<IVelreLorApiClient>(services => new VelreLorApiClient(services.GetRequiredService<HttpClient>(), services.GetRequiredService<IAppSessionStore>()));
        builder.Services.AddSingleton<IRemoteFirmwareService>(services => new RemoteFirmwareService(services.GetRequiredService<HttpClient>(), FileSystem.AppDataDirectory, Path.Combine(resourcePath, "Firmware")));
        // The queue sends through the API client, which is itself built with the session store.
        builder.Services.AddSingleton<IUploadReportQueue>(services => new UploadReportQueue(services.GetRequiredService<IVelreLorApiClient>(), FileSystem.AppDataDirectory));

        return builder.Build();
    }
}
