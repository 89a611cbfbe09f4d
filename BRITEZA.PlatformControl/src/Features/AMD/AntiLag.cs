using AMD.ADLX;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Hardware.GPU.AMDFeatures;
/// <summary>
/// Implements interface functionality for pressence detection and setting/reset of AMD AntiLag latency reduction feature.
/// </summary>
public class AntiLagFeature : IADLXSwitchableFeature
{
    private readonly IADLX3DAntiLag _feature;
    /// <summary>
    /// Saves actual Anti-Lag feature.
    /// </summary>
    /// <param name="feature">Valid AMD AntiLag feature structure obtained from GPUServices.</param>
    public AntiLagFeature(IADLX3DAntiLag feature)
    {
        _feature = feature;
    }
    /// <summary>
    /// Determines whether the current AMD GPU supports Anti-Lag or not.
    /// </summary>
    /// <returns>True, if the feature is supported. False, otherwise.</returns>
    public bool IsSupported()
    {
        // try/finally releases the native bool even if IsSupported throws.
        var ptr = ADLX.new_boolP();
        try
        {
            return _feature.IsSupported(ptr) == ADLX_RESULT.ADLX_OK && ADLX.boolP_value(ptr);
        }
        finally
        {
            ADLX.delete_boolP(ptr);
        }
    }
    /// <summary>
    /// Determines, if the Anti-Lag feature has enabled state or not.
    /// </summary>
    /// <returns>True, if the feature is enabled now. False, otherwise.</returns>
    public bool IsEnabled()
    {
        var ptr = ADLX.new_boolP();
        try
        {
            return _feature.IsEnabled(ptr) == ADLX_RESULT.ADLX_OK && ADLX.boolP_value(ptr);
        }
        finally
        {
            ADLX.delete_boolP(ptr);
        }
    }
    /// <summary>
    /// Sets the Anti-Lag feature state as enabled/disabled.
    /// </summary>
    /// <param name="enabled">New state of feature. True for enabled and vice versa.</param>
    /// <returns>True, if the setting operation succeded. False, otherwise.</returns>
    public bool SetEnabled(bool enabled)
    {
        var res = _feature.SetEnabled(enabled);
        // The log re-queries IsEnabled after the set, so it shows the state the driver actually
        // reports, not just the one requested.
        PlatformLog.Log($"[ANTILAG] SetEnabled({enabled}) => {res} | IsEnabled()={IsEnabled()}");
        // The return value reflects only the SetEnabled result, not the state queried for the log.
        return res == ADLX_RESULT.ADLX_OK;
    }
}
