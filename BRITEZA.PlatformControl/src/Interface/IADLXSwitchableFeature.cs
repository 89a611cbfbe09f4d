/*
 * A switchable feature with a support check, a state read, and a setter that returns a bool.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface IADLXSwitchableFeature
{
    bool IsSupported();
    bool IsEnabled();
    bool SetEnabled(bool enabled);
}
