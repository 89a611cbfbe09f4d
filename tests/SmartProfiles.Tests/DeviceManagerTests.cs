/*
 * Feeds a 64-byte HID report with one set byte into DeviceManager's private ProcessHidReport by
 * reflection, as from a LegionGo2, and requires exactly one ButtonPressed event, LegionGo_R, in
 * that order.
 */
using System.Reflection;
using SybeTix.Devices;

namespace SmartProfiles.Tests;

public class DeviceManagerTests
{
    [Fact]
    public void LegionGo2Report_RaisesItsButtonEvents()
    {
        var pressed = new List<string>();
        Action<string> onPressed = pressed.Add;
        DeviceManager.Instance.ButtonPressed += onPressed;
        try
        {
            var report = new byte[64];
            report[17] = 0x40;
            typeof(DeviceManager).GetMethod("ProcessHidReport", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(DeviceManager.Instance, ["LegionGo2", report]);
        }
        finally
        {
            // Unsubscribed in finally because DeviceManager.Instance is shared and outlives this
            // test, even when the invoke throws.
            DeviceManager.Instance.ButtonPressed -= onPressed;
        }

        Assert.Equal(["LegionGo_R"], pressed);
    }
}
