/*
 * Like IADLXSwitchableFeature, but the support probe returns a FeatureProbeState and makes two
 * retries by default.
 */
namespace BRITEZA.PlatformControl.Interface;

public interface IADLXSwitchableFeature2
{
    FeatureProbeState IsSupported(int retries = 2);
    bool IsEnabled();
    bool SetEnabled(bool enabled);
}
