/*
 * Keeps one process-wide device manager and returns its detected device name, or an empty string
 * when no manager has been set or the manager returns null.
 */
using BRITEZA.PlatformControl.Interface;

namespace BRITEZA.PlatformControl.Devices;

public static class ZDDeviceManager
{
    private static IDeviceManager? _deviceManager;

    public static void SetDeviceManager(IDeviceManager deviceManager)
    {
        _deviceManager = deviceManager;
    }

    public static string GetDetectedDevice()
    {
        return _deviceManager?.GetDetectedDevice() ?? "";
    }
}
