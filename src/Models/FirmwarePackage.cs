/*
 * Immutable record bundling package metadata with an ordered, read-only image list.
 */
namespace VelreLor.Models;

public sealed record FirmwarePackage(
    string Id,
    string DisplayName,
    string Version,
    string Chip,
    bool IsFactory,
    bool IsConfirmedFullImage,
    IReadOnlyList<FirmwareImage> Images);
