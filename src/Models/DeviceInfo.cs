/*
 * Immutable record pairing a serial device with its chip, flash size, MAC.
 */
namespace VelreLor.Models;

public sealed record DeviceInfo(
    SerialDevice SerialDevice,
    string Chip,
    long FlashSizeBytes,
    string MacAddress,
    int BaudRate);
