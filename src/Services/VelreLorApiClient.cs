/*
 * Wraps a JSON-over-POST backend. Each public method builds its request through
 * CreateRequestAsync, sends it with the injected HttpClient, and turns the outcome into an
 * OperationResult instead of throwing. A non-success status becomes an "http_<code>" failure that
 * carries a capped copy of the response body. VerifyCodeAsync is the only method that writes
 * shared state: it stores the returned access token, and CreateRequestAsync reads that token back
 * for every later request.
 */
using System.Net.Http.Json;
using System.Text.Json;
using VelreLor.Models;
namespace VelreLor.Services;
public sealed class VelreLorApiClient : IVelreLorApiClient
{
    private readonly HttpClient httpClient;
    private readonly IAppSessionStore sessionStore;
    public VelreLorApiClient(HttpClient httpClient, IAppSessionStore sessionStore) { this.httpClient = httpClient; this.sessionStore = sessionStore; }
    public async Task<OperationResult<UserCheckResult>> CheckUserAsync(string email, CancellationToken cancellationToken)
    {
        using var request = await CreateRequestAsync("check", new { email });
        // A TaskCanceledException while the caller's token is not cancelled is reported as
        // api_timeout. If the caller did cancel, the result is api_unavailable rather than a
        // propagated exception, unlike the other methods.
        try
        {
            using var response = await httpClient.SendAsync(request, cancellationToken); string body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode) return OperationResult<UserCheckResult>.Failure($"http_{(int)response.StatusCode}", Limit(body));
            // Case-insensitive matching lets camelCase JSON bind to the model. A literal "null"
            // body deserializes to null and is reported as invalid_response.
            var result = JsonSerializer.Deserialize<UserCheckResult>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive=true }); return result is null ? OperationResult<UserCheckResult>.Failure("invalid_response", Limit(body)) : OperationResult<UserCheckResult>.Success(result);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException) { return OperationResult<UserCheckResult>.Failure(exception is TaskCanceledException && !cancellationToken.IsCancellationRequested ? "api_timeout" : "api_unavailable", exception.Message); }
        catch (JsonException exception) { return OperationResult<UserCheckResult>.Failure("invalid_response", exception.Message); }
    }
    public Task<OperationResult> RegisterAsync(string name,string email,string selectedCountry,string detectedCountry,bool newsletterConsent,string newsletterConsentVersion,string appVersion,string privacyPolicyVersion,CancellationToken cancellationToken)
        => SendAsync("register",new{email,name,selectedCountry,detectedCountry,newsletterConsent,newsletterConsentVersion,appVersion,privacyPolicyVersion},cancellationToken);
    public Task<OperationResult> SendVerificationCodeAsync(string email,string selectedCountry,CancellationToken cancellationToken)=>SendAsync("verify/send",new{email,selectedCountry},cancellationToken);
    public async Task<OperationResult> VerifyCodeAsync(string email,string code,CancellationToken cancellationToken)
    {
        using var request = await CreateRequestAsync("verify", new { email = email.Trim().ToLowerInvariant(), code = code.Trim() });
        // Cancellation is reported as api_timeout only when the caller's token was not cancelled;
        // a real caller cancellation escapes the filter and propagates.
        try
        {
            using var response = await httpClient.SendAsync(request, cancellationToken);
            string body = await response.Content.ReadAsStringAsync(cancellationToken);
            if (!response.IsSuccessStatusCode) return OperationResult.Failure($"http_{(int)response.StatusCode}", Limit(body));
            var session = JsonSerializer.Deserialize<SessionResponse>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // A missing body, a null token or a whitespace token all fail here. ExpiresAtUtc is
            // parsed but never used.
            if (string.IsNullOrWhiteSpace(session?.AccessToken)) return OperationResult.Failure("invalid_response", Limit(body));
            // Once stored, the token makes CreateRequestAsync attach a bearer header to every
            // subsequent call.
            await sessionStore.SetAsync(session.AccessToken);
            return OperationResult.Success();
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) { return OperationResult.Failure("api_timeout"); }
        catch (HttpRequestException exception) { return OperationResult.Failure("api_unavailable", exception.Message); }
        catch (JsonException exception) { return OperationResult.Failure("invalid_response", exception.Message); }
    }
    public async Task<OperationResult> ReportUploadAsync(string email,string macAddress,string firmwareVersion,CancellationToken cancellationToken)
    {
        using var request=await CreateRequestAsync("upload",new{macAddress,firmwareVersion});
        // Success depends on the status code alone. The body is read only to fill the failure
        // detail, so no JSON error can occur here.
        try{using var response=await httpClient.SendAsync(request,cancellationToken);string body=await response.Content.ReadAsStringAsync(cancellationToken);return response.IsSuccessStatusCode?OperationResult.Success():OperationResult.Failure($"http_{(int)response.StatusCode}",Limit(body));}catch(OperationCanceledException) when(!cancellationToken.IsCancellationRequested){return OperationResult.Failure("api_timeout");}catch(HttpRequestException exception){return OperationResult.Failure("api_unavailable",exception.Message);}
    }
    /// <summary>
    /// Shared send path for the register and verify/send calls, whose response body matters only on
    /// failure.
    /// </summary>
    private async Task<OperationResult> SendAsync(string path,object payload,CancellationToken cancellationToken)
    {
        using var request=await CreateRequestAsync(path,payload);
        try{using var response=await httpClient.SendAsync(request,cancellationToken);string body=await response.Content.ReadAsStringAsync(cancellationToken);return response.IsSuccessStatusCode?OperationResult.Success():OperationResult.Failure($"http_{(int)response.StatusCode}",Limit(body));}catch(OperationCanceledException) when(!cancellationToken.IsCancellationRequested){return OperationResult.Failure("api_timeout");}catch(HttpRequestException exception){return OperationResult.Failure("api_unavailable",exception.Message);}
    }
    private async Task<HttpRequestMessage> CreateRequestAsync(string path, object payload)
    {
        // The path is relative, so the HttpClient must have a BaseAddress for the send to succeed.
        var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(payload) };
        string? bearerToken = await sessionStore.GetAsync();
        // With no stored token, or a blank one, the request goes out without an Authorization
        // header, as it does before verification.
        if (!string.IsNullOrWhiteSpace(bearerToken)) request.Headers.Authorization = new("Bearer", bearerToken);
        return request;
    }
    /// <summary>
    /// Caps error detail at 1024 characters; a 3000-character body keeps only its first 1024.
    /// </summary>
    private static string Limit(string body)=>body.Length>1024?body[..1024]:body;
    /// <summary>
    /// Shape of the verify response; only AccessToken is required by the caller.
    /// </summary>
    private sealed record SessionResponse(string AccessToken, DateTimeOffset ExpiresAtUtc);
}
