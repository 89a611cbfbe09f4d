// Stands in for HidLibrary's HidDevice: one HID device whose reports are handed on to HidSharp.
using HidSharp;

namespace HidLibrary;

public class HidDevice
{
    private readonly HidSharp.HidDevice _device;
    private HidStream? _stream;

    internal HidDevice(HidSharp.HidDevice device)
    {
        _device = device;
        Attributes = new HidDeviceAttributes(device.VendorID, device.ProductID);
    }

    public string DevicePath => _device.DevicePath;
    public string Description => _device.GetFriendlyName();
    public HidDeviceAttributes Attributes { get; }
    public HidDeviceCapabilities Capabilities => new(_device.GetMaxInputReportLength());
    public bool IsConnected => DeviceList.Local.GetHidDevices().Any(d => d.DevicePath == DevicePath);
    public bool IsOpen => _stream != null;

    public void OpenDevice()
    {
        if (_stream == null && _device.TryOpen(out HidStream stream)) _stream = stream;
    }

    public void CloseDevice()
    {
        _stream?.Dispose();
        _stream = null;
    }

    public bool Write(byte[] data) => Use(s => s.Write(Pad(data, _device.GetMaxOutputReportLength())));

    public bool WriteFeatureData(byte[] data) => Use(s => s.SetFeature(Pad(data, _device.GetMaxFeatureReportLength())));

    public bool ReadFeatureData(out byte[] data, byte reportId = 0)
    {
        byte[] buffer = [];
        bool ok = Use(s =>
        {
            buffer = new byte[_device.GetMaxFeatureReportLength()];
            buffer[0] = reportId;
            s.GetFeature(buffer);
        });
        data = buffer;
        return ok;
    }

    /// <summary>
    /// A failed read gives an empty report here, whereas HidLibrary's HidReport carries a read
    /// status instead.
    /// </summary>
    public HidReport ReadReport()
    {
        byte[] report = [];
        Use(s => report = s.Read());
        return new HidReport(report.Length > 1 ? report[1..] : []);
    }

    private static byte[] Pad(byte[] data, int length)
    {
        var buffer = new byte[Math.Max(length, data.Length)];
        data.CopyTo(buffer, 0);
        return buffer;
    }

    private bool Use(Action<HidStream> action)
    {
        try
        {
            if (_stream != null)
            {
                action(_stream);
                return true;
            }
            using var stream = _device.Open();
            action(stream);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
