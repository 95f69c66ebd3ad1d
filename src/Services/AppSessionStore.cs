namespace VelreLor.Services;

public sealed class AppSessionStore : IAppSessionStore
{
    private const string Key = "velrelor_app_session_v1";
    private const string PreferencesFallbackKey = "velrelor_debug_app_session_v1";

    public async Task<string?> GetAsync()
    {
        try
        {
            var token = await SecureStorage.Default.GetAsync(Key);
            if (!string.IsNullOrWhiteSpace(token)) return token;
        }
        catch { }
        // Reached when secure storage throws or holds only blank text; returns the settings copy,
        // or null when none was saved.
        return Preferences.Default.Get<string>(PreferencesFallbackKey, null);
    }

    public async Task SetAsync(string token)
    {
        // A secure write drops any plain copy an earlier failed write left.
        try { await SecureStorage.Default.SetAsync(Key, token); Preferences.Default.Remove(PreferencesFallbackKey); return; } catch { }
        // Written only when the secure write fails, so reads still find the token.
        Preferences.Default.Set(PreferencesFallbackKey, token);
    }

    public void Clear()
    {
        try { SecureStorage.Default.Remove(Key); } catch { }
        Preferences.Default.Remove(PreferencesFallbackKey);
    }
}
