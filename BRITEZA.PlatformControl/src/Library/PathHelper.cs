/*
 * Returns the detected device name from ZDDeviceManager, and a fixed sub-tag string.
 */
using BRITEZA.PlatformControl.Devices;

namespace BRITEZA.PlatformControl.Library;

public static class PathHelper
{
    public static string GetDevice() => ZDDeviceManager.GetDetectedDevice();

    public static string GetSubExtratags() => "Metrics";
}
