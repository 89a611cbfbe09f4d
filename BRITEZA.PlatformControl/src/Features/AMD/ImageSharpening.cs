using AMD.ADLX;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Hardware.GPU.AMDFeatures;
/// <summary>
/// Implements interface functionality for pressence detection and setting/reset of AMD Image Sharpening feature for Radeon Image Sharpening.
/// </summary>
public class ImageSharpeningFeature: IADLXSwitchableFeature
{
    private readonly IADLX3DImageSharpening _feature;
    /// <summary>
    /// Saves actual Image Sharpening feature.
    /// </summary>
    /// <param name="feature">Valid AMD ImageSharpening feature structure obtained from GPUServices.</param>
    public ImageSharpeningFeature(IADLX3DImageSharpening feature)
    {
        _feature = feature;
    }
    /// <summary>
    /// Determines whether the current AMD GPU supports RIS/RCS or not.
    /// </summary>
    /// <returns>True, if the feature is supported. False, otherwise.</returns>
    public bool IsSupported()
    {
        // The bool buffer is native memory from ADLX, so finally frees it on every path, including
        // a throw. A failed query and an unsupported GPU both return false.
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
    /// Determines, if the Image Sharpening feature has enabled state or not.
    /// </summary>
    /// <returns>True, if the feature is enabled now. False, otherwise.</returns>
    public bool IsEnabled()
    {
        // A failed query reads the same as disabled.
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
    /// Sets the RIS feature state as enabled/disabled.
    /// </summary>
    /// <param name="enabled">New state of feature. True for enabled and vice versa.</param>
    /// <returns>True, if the setting operation succeded. False, otherwise.</returns>
    public bool SetEnabled(bool enabled)
    {
        var res = _feature.SetEnabled(enabled);
        // The log line calls IsEnabled() again, so each set makes a second driver query. The
        // result returned comes only from SetEnabled.
        PlatformLog.Log($"[IMAGESHARPENING] SetEnabled({enabled}) => {res} | IsEnabled()={IsEnabled()}");
        return res == ADLX_RESULT.ADLX_OK;
    }
    /// <summary>
    /// Gets the current sharpening intensity value.
    /// </summary>
    /// <returns>Sharpening level in current GPU units.</returns>
    public int GetSharpness()
    {
        var p = ADLX.new_intP();
        try
        {
            // The value is read before finally frees the buffer. -1 means the query failed, so
            // callers must treat a negative result as no reading rather than as a level.
            if (_feature.GetSharpness(p) == ADLX_RESULT.ADLX_OK)
            {
                return ADLX.intP_value(p);
            }
            else
                return -1;
        }
        finally
        {
            ADLX.delete_intP(p);
        }
    }
    /// <summary>
    /// Sets the sharpening intensity level.
    /// </summary>
    /// <param name="sharpness">New intensity level.</param>
    /// <returns>True, if the setting operation succeded. False, otherwise.</returns>
    public bool SetSharpness(int sharpness)
    {
        // The value goes to the driver unchecked. A level the driver rejects shows up only as a
        // false return.
        return _feature.SetSharpness(sharpness) == ADLX_RESULT.ADLX_OK;
    }
}
