using System.Net.NetworkInformation;
using SybeTix.Devices;

namespace SmartProfiles.Tests;

public class DeviceIdentifierTests
{
    [Fact]
    public void GenerateSecureId_IsStableHexFromAnUpInterface()
    {
        // Without an Ethernet or Wi-Fi interface that is up, the id is expected to be a GUID
        // instead.
        bool up = NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
            && n.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211);
        string id = DeviceIdentifier.GenerateSecureId();

        if (!up)
        {
            Assert.True(Guid.TryParse(id, out _));
            return;
        }
        // 16 uppercase hex digits, and the same value again on a second call.
        Assert.Matches("^[0-9A-F]{16}$", id);
        Assert.Equal(id, DeviceIdentifier.GenerateSecureId());
    }
}
