// Stands in for HidLibrary's HidReport: an input report's data after its report id.
namespace HidLibrary;

public class HidReport(byte[] data)
{
    public byte[] Data { get; } = data;
}
