using AMD.ADLX;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Hardware.GPU.AMDFeatures;
/// <summary>
/// Implements interface functionality for pressence detection and setting/reset of AMD Fluid Motion Frames (AFMF) frame generation feature.
/// </summary>
public class AFMFFeature : IADLXSwitchableFeature
{
    private readonly IADLX3DAMDFluidMotionFrames _feature;
    /// <summary>
    /// Saves actual AFMF feature.
    /// </summary>
    /// <param name="feature">Valid AMD AFMF feature structure obtained from GPUServices.</param>
    public AFMFFeature(IADLX3DAMDFluidMotionFrames feature)
    {
        _feature = feature;
    }
    /// <summary>
    /// Determines whether the current AMD GPU supports AFMF frame generation or not.
    /// </summary>
    /// <returns>True, if the feature is supported. False, otherwise.</returns>
    public bool IsSupported()
    {
        // The native bool is allocated here and released after its value is read.
        var ptr = ADLX.new_boolP();
        var ret = _feature!.IsSupported(ptr);
        var res = ADLX.boolP_value(ptr);
        ADLX.delete_boolP(ptr);

        PlatformLog.Log($"[ADLDIAG] AFMF.IsSupported res={res} ret={ret}");
        // res is read even when ret signals an error. Only ret being ADLX_OK makes res count.
        return ret == ADLX_RESULT.ADLX_OK && res;
    }
    /// <summary>
    /// Determines, if the AFMF feature has enabled state or not.
    /// </summary>
    /// <returns>True, if the feature is enabled now. False, otherwise.</returns>
    public bool IsEnabled()
    {
        var ptr = ADLX.new_boolP();
        try
        {
            // && short-circuits, so the native bool is read only when the call returned ADLX_OK.
            // The finally block releases it even if the call throws.
            return _feature!.IsEnabled(ptr) == ADLX_RESULT.ADLX_OK && ADLX.boolP_value(ptr);
        }
        finally
        {
            ADLX.delete_boolP(ptr);
        }
    }
    /// <summary>
    /// Sets the AFMF feature state as enabled/disabled.
    /// </summary>
    /// <param name="enabled">New state of feature. True for enabled and vice versa.</param>
    /// <returns>True, if the setting operation succeded. False, otherwise.</returns>
    public bool SetEnabled(bool enabled)
    {
        // The ! only suppresses a nullability warning; no check happens here.
        return _feature!.SetEnabled(enabled) == ADLX_RESULT.ADLX_OK;
    }
}
