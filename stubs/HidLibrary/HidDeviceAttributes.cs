// Stands in for HidLibrary's HidDeviceAttributes: a device's vendor and product ids.
namespace HidLibrary;

public class HidDeviceAttributes(int vendorId, int productId)
{
    public int VendorId { get; } = vendorId;
    public int ProductId { get; } = productId;
}
