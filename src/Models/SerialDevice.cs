namespace VelreLor.Models;

/// <summary>
/// Represents a serial port device with USB vendor/product info.
/// </summary>
public sealed record SerialDevice(
    string PortName,
    int? VendorId,
    int? ProductId,
    string Description)
{
    /// <summary>
    /// Whether this device uses a CP210x chip.
    /// </summary>
    public bool IsCp210x => VendorId == 0x10C4;

    /// <summary>
    /// Whether this device appears to be a USB-serial adapter commonly used with grills.
    /// </summary>
    public bool IsLikelyUsbSerial =>
        IsCp210x ||
        PortName.Contains("usbserial", StringComparison.OrdinalIgnoreCase) ||
        PortName.Contains("SLAB_USBtoUART", StringComparison.OrdinalIgnoreCase) ||
        PortName.Contains("usbmodem", StringComparison.OrdinalIgnoreCase);
}
