/*
 * Immutable progress snapshot: stage, message and an optional, nullable fraction.
 */
namespace VelreLor.Models;

public sealed record FlashProgress(
    FlashStage Stage,
    double? Fraction,
    string Message);
