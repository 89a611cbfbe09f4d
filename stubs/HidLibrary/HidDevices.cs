// Stands in for HidLibrary's HidDevices: lists HID devices through HidSharp.
using HidSharp;

namespace HidLibrary;

public static class HidDevices
{
    public static IEnumerable<HidDevice> Enumerate() =>
        DeviceList.Local.GetHidDevices().Select(d => new HidDevice(d));

    public static IEnumerable<HidDevice> Enumerate(int vendorId, int productId) =>
        DeviceList.Local.GetHidDevices(vendorId, productId).Select(d => new HidDevice(d));
}
