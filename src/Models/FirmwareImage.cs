/*
 * Immutable record of one image's path, offset, size and SHA-256 string.
 */
namespace VelreLor.Models;

public sealed record FirmwareImage(
    string Path,
    long Offset,
    long Size,
    string Sha256);
