/*
 * Reports the detected device name as a string.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface IDeviceManager
{
    string GetDetectedDevice();
}
