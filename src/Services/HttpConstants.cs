namespace VelreLor.Services;

/// <summary>
/// Firmware endpoints, relative to the shared HttpClient's base address like every API call.
/// </summary>
public static class HttpConstants
{
    public const string AlbemexFirmwareLatestUrl = "firmware/latest";
    public const string AlbemexFirmwareApplicationDownloadUrl = "firmware/application";
}
