/*
 * Result records pair a success flag with an optional error code and diagnostics, and their
 * factories keep these consistent.
 */
namespace VelreLor.Models;

public sealed record OperationResult(
    bool IsSuccess,
    string? ErrorCode,
    string Diagnostic)
{
    public static OperationResult Success(string diagnostic = "") => new(true, null, diagnostic);
    public static OperationResult Failure(string code, string diagnostic = "") => new(false, code, diagnostic);
}

public sealed record OperationResult<T>(
    bool IsSuccess,
    T? Value,
    string? ErrorCode,
    string Diagnostic)
{
    public static OperationResult<T> Success(T value, string diagnostic = "") => new(true, value, null, diagnostic);
    /// <summary>
    /// Value becomes default; with unconstrained T, value types get zero-like defaults, not null.
    /// </summary>
    public static OperationResult<T> Failure(string code, string diagnostic = "") => new(false, default, code, diagnostic);
}
