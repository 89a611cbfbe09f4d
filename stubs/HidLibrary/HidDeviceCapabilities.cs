// Stands in for HidLibrary's HidDeviceCapabilities: a device's input report length.
namespace HidLibrary;

public class HidDeviceCapabilities(int inputReportByteLength)
{
    public int InputReportByteLength { get; } = inputReportByteLength;
}
