// Stand-in for the VelreLor API and firmware server, for tests and runs by hand: the e-mail
// check, registration and verification, upload reports and the latest firmware release, all kept
// in memory. A verification code is "sent" by printing `code for <email>: <code>` to the console
// and is readable through LastCode.
using System.Net;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VelreLor.Stubs.Server;

/// <summary>One upload report as the server stored it, with the e-mail of the token that sent it.</summary>
public sealed record UploadReport(string Email, string MacAddress, string FirmwareVersion);

internal sealed record EmailRequest(string? Email);
internal sealed record VerifyRequest(string? Email, string? Code);
internal sealed record UploadRequest(string? MacAddress, string? FirmwareVersion);

/// <summary>
/// Serves the API under /api/ on 127.0.0.1. E-mails compare ignoring case; a code is valid once,
/// until a newer one is sent; tokens last 30 days.
/// </summary>
public sealed class StandInServer : IAsyncDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<string, User> _users = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Session> _sessions = new(StringComparer.Ordinal);
    private readonly List<UploadReport> _reports = [];
    private readonly byte[] _firmware;
    private readonly object _release;
    private WebApplication _app = null!;

    private StandInServer(byte[] firmware, string version, string? advertisedSha256)
    {
        _firmware = firmware;
        var id = new string(version.Select(c => char.IsAsciiLetterOrDigit(c) || c is '_' or '-' ? c : '-').ToArray());
        _release = new
        {
            id = id.Length > 80 ? id[..80] : id,
            version,
            model = "ESP32",
            sizeBytes = firmware.LongLength,
            sha256 = advertisedSha256 ?? Convert.ToHexStringLower(SHA256.HashData(firmware))
        };
    }

    /// <summary>The API base address, ending in /api/, as the app's HttpClient uses it.</summary>
    public Uri BaseAddress { get; private set; } = null!;

    public IReadOnlyList<UploadReport> Reports
    {
        get { lock (_gate) return _reports.ToArray(); }
    }

    /// <summary>
    /// Starts on 127.0.0.1 (port 0 picks a free one). The release is the given file and version;
    /// advertisedSha256 replaces the hash it announces, to make a release that fails its check.
    /// </summary>
    public static async Task<StandInServer> StartAsync(string firmwarePath, string version, int port = 0, string? advertisedSha256 = null)
    {
        var server = new StandInServer(await File.ReadAllBytesAsync(firmwarePath), version, advertisedSha256);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
        var app = builder.Build();

        var api = app.MapGroup("/api");
        api.MapPost("check", (EmailRequest body, HttpRequest request) => server.Check(body.Email, request));
        api.MapPost("register", (EmailRequest body) => server.Register(body.Email));
        api.MapPost("verify/send", (EmailRequest body) => server.SendAgain(body.Email));
        api.MapPost("verify", (VerifyRequest body) => server.Verify(body.Email, body.Code));
        api.MapPost("upload", (UploadRequest body, HttpRequest request) => server.Upload(body, request));
        api.MapGet("firmware/latest", () => Results.Ok(server._release));
        api.MapGet("firmware/application", () => Results.Bytes(server._firmware, "application/octet-stream"));

        await app.StartAsync();
        // The bound address, with the port Kestrel picked when port 0 was asked for.
        var address = app.Urls.First();
        server._app = app;
        server.BaseAddress = new Uri(address.TrimEnd('/') + "/api/");
        return server;
    }

    /// <summary>The last code sent to the e-mail, used or not; null when none was sent.</summary>
    public string? LastCode(string email)
    {
        lock (_gate) return _users.TryGetValue(email.Trim(), out var user) ? user.Code : null;
    }

    public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    private IResult Check(string? email, HttpRequest request)
    {
        if (string.IsNullOrWhiteSpace(email)) return Results.BadRequest(new { error = "email_required" });
        lock (_gate)
        {
            var exists = _users.TryGetValue(email.Trim(), out var user);
            var authenticated = exists && string.Equals(TokenOwner(request), email.Trim(), StringComparison.OrdinalIgnoreCase);
            return Results.Ok(new { exists, verified = exists && user!.Verified, authenticated });
        }
    }

    private IResult Register(string? email)
    {
        if (string.IsNullOrWhiteSpace(email)) return Results.BadRequest(new { error = "email_required" });
        lock (_gate)
        {
            if (_users.ContainsKey(email.Trim())) return Results.Conflict(new { error = "user_exists" });
            _users[email.Trim()] = new User();
            return SendCode(email.Trim());
        }
    }

    private IResult SendAgain(string? email)
    {
        lock (_gate)
        {
            return _users.ContainsKey(email?.Trim() ?? "") ? SendCode(email!.Trim()) : Results.NotFound(new { error = "user_not_found" });
        }
    }

    /// <summary>Called under the gate; replaces any earlier code of the user.</summary>
    private IResult SendCode(string email)
    {
        var user = _users[email];
        user.Code = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
        user.CodeUsed = false;
        Console.WriteLine($"code for {email}: {user.Code}");
        return Results.Ok(new { sent = true });
    }

    private IResult Verify(string? email, string? code)
    {
        lock (_gate)
        {
            if (!_users.TryGetValue(email?.Trim() ?? "", out var user) || user.CodeUsed || user.Code is null || user.Code != code?.Trim())
                return Results.BadRequest(new { error = "invalid_code" });
            user.CodeUsed = true;
            user.Verified = true;
            var session = new Session(email!.Trim(), DateTimeOffset.UtcNow.AddDays(30));
            var accessToken = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
            _sessions[accessToken] = session;
            return Results.Ok(new { accessToken, expiresAtUtc = session.ExpiresAtUtc });
        }
    }

    private IResult Upload(UploadRequest body, HttpRequest request)
    {
        lock (_gate)
        {
            if (TokenOwner(request) is not { } email) return Results.Json(new { error = "unauthorized" }, statusCode: StatusCodes.Status401Unauthorized);
            if (string.IsNullOrWhiteSpace(body.MacAddress) || string.IsNullOrWhiteSpace(body.FirmwareVersion))
                return Results.BadRequest(new { error = "report_incomplete" });
            _reports.Add(new UploadReport(email, body.MacAddress, body.FirmwareVersion));
            return Results.Ok(new { stored = true });
        }
    }

    /// <summary>Called under the gate: the e-mail of a valid bearer token, else null.</summary>
    private string? TokenOwner(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            && _sessions.TryGetValue(header[7..].Trim(), out var session) && session.ExpiresAtUtc > DateTimeOffset.UtcNow
            ? session.Email
            : null;
    }

    private sealed class User
    {
        public string? Code;
        public bool CodeUsed;
        public bool Verified;
    }

    private sealed record Session(string Email, DateTimeOffset ExpiresAtUtc);
}
