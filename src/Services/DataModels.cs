/*
 * Immutable records carrying user-check outcomes, serial device change events and process run
 * results between services.
 */
using VelreLor.Models;

namespace VelreLor.Services;

/// <summary>
/// Authenticated is false unless a caller passes it.
/// </summary>
public sealed record UserCheckResult(bool Exists, bool Verified, bool Authenticated = false);

public sealed record SerialDeviceChange(SerialDeviceChangeKind Kind, SerialDevice Device);

public sealed record ProcessRunResult(int ExitCode, string Output, bool TimedOut);
