using AMD.ADLX;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Hardware.GPU.AMDFeatures;
/// <summary>
/// Implements interface functionality for pressence detection and setting/reset of AMD Boost feature.
/// The feature utilises VRS (Variable Rate Shading) to improve the performance by lowering the quality in fast-moving scenes.
/// </summary>
public class BoostFeature : IADLXSwitchableFeature
{
    private readonly IADLX3DBoost _feature;
    /// <summary>
    /// Saves actual Boost feature.
    /// </summary>
    /// <param name="feature">Valid AMD Boost feature structure obtained from GPUServices.</param>
    public BoostFeature(IADLX3DBoost feature)
    {
        _feature = feature;
    }
    /// <summary>
    /// Determines whether the current AMD GPU supports Boost or not.
    /// </summary>
    /// <returns>True, if the feature is supported. False, otherwise.</returns>
    public bool IsSupported()
    {
        // The bool buffer is native memory from ADLX, so finally frees it on every path, including
        // when IsSupported throws. A failed query and an unsupported GPU both return false, so
        // callers cannot tell them apart.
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
    /// Determines, if the Boost feature has enabled state or not.
    /// </summary>
    /// <returns>True, if the feature is enabled now. False, otherwise.</returns>
    public bool IsEnabled()
    {
        // Same buffer handling as IsSupported. A failed query reads as disabled.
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
    /// Sets the Boost feature state as enabled/disabled.
    /// </summary>
    /// <param name="enabled">New state of feature. True for enabled and vice versa.</param>
    /// <returns>True, if the setting operation succeded. False, otherwise.</returns>
    public bool SetEnabled(bool enabled)
    {
        var res = _feature.SetEnabled(enabled);
        // The log line calls IsEnabled() again, so each set makes a second driver query. The
        // return value reflects only the set call, not that readback.
        PlatformLog.Log($"[BOOST] SetEnabled({enabled}) => {res} | IsEnabled()={IsEnabled()}");
        return res == ADLX_RESULT.ADLX_OK;
    }
}
