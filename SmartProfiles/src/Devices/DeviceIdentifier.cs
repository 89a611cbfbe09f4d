/*
 * Builds a per-machine identifier from the MAC address of the first active Wi-Fi adapter, or
 * failing that the first active Ethernet adapter. When neither exists it falls back to a random
 * GUID, which differs on every call.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace SybeTix.Devices;

public class DeviceIdentifier
{
    public static string GenerateSecureId()
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return System.Guid.NewGuid().ToString();

        using var sha256 = SHA256.Create();
        // SHA-256 gives 32 bytes, which become 64 hex digits once the dashes are removed; only the
        // first 16 are kept.
        return System.BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(macAddress))).Replace("-", "")[..16];
    }

    private static string? GetMacAddress()
    {
        var wifi = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
        if (wifi != null) return wifi.GetPhysicalAddress().ToString();
        return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)?.GetPhysicalAddress().ToString();
    }
}
