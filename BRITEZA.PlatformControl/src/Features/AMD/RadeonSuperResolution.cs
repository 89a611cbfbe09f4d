using AMD.ADLX;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Hardware.GPU.AMDFeatures;

/// <summary>
/// Implements interface functionality for pressence detection and setting/reset of AMD RSR(Radeon Super Resolution) feature.
/// </summary>
public class RSRFeature : IADLXSwitchableFeature2
{
    private readonly IADLX3DRadeonSuperResolution _feature;
    private readonly object _probeLock = new();

    /// <summary>
    /// Saves actual RSR feature.
    /// </summary>
    /// <param name="feature">Valid AMD RSR feature structure obtained from GPUServices.</param>
    public RSRFeature(IADLX3DRadeonSuperResolution feature)
    {
        _feature = feature;
    }
    /// <summary>
    /// Determines whether the current AMD GPU supports RSR or not.
    /// </summary>
    /// <returns>True, if the feature is supported. False, otherwise.</returns>
    public FeatureProbeState IsSupported(int _retries = 2)
    {
        // The lock covers IsSupported only, and it stays held through the sleeps. With the default
        // of 2 retries, a caller can wait up to 360 ms plus three native calls.
        lock (_probeLock)
        {
            if (_feature is null)
                return FeatureProbeState.NotAvailable;

            // Runs _retries + 1 attempts, so the default makes three calls. A negative value makes
            // no call and returns Error.
            for (int attempt = 0; attempt <= _retries; attempt++)
            {
                // A fresh native bool is allocated on each attempt. The finally below frees it
                // even if IsSupported throws.
                var outPtr = ADLX.new_boolP();
                try
                {
                    var res = _feature.IsSupported(outPtr);
                    PlatformLog.Log($"[RSRDIAG] IsSupported try {attempt} res={res}");

                    // Only ADLX_OK ends the loop, whatever the flag says. Any other result is
                    // retried.
                    if (res == ADLX_RESULT.ADLX_OK)
                    {
                        bool supported = ADLX.boolP_value(outPtr);
                        PlatformLog.Log($"[RSRDIAG] IsSupported try {attempt} res={res} supported={supported}");

                        // WICHTIG: supported==false kann "blockiert" bedeuten: Boost ON, Preset aus, per-game usw.
                        return supported ? FeatureProbeState.AvailableNow
                                         : FeatureProbeState.BlockedByState;
                    }
                }
                finally { ADLX.delete_boolP(outPtr); }

                // No sleep follows the last attempt.
                if (attempt < _retries)
                    Thread.Sleep(180);
            }

            // Reached only when every attempt returned a non-OK result.
            return FeatureProbeState.Error;
        }
    }
    /// <summary>
    /// Determines, if the RSR feature has enabled state or not.
    /// </summary>
    /// <returns>True, if the feature is enabled now. False, otherwise.</returns>
    public bool IsEnabled()
    {
        var ptr = ADLX.new_boolP(); // IMPORTANT
        try
        {
            // The flag is read only after ADLX_OK. A failed call therefore also returns false, the
            // same as "disabled".
            return _feature.IsEnabled(ptr) == ADLX_RESULT.ADLX_OK && ADLX.boolP_value(ptr);
        }
        finally
        {
            ADLX.delete_boolP(ptr);
        }
    }
    /// <summary>
    /// Gets the current sharpening intensity value.
    /// </summary>
    /// <returns>Sharpening level in current GPU units.</returns>
    public int GetSharpness()
    {
        var ptr = ADLX.new_intP();
        try
        {
            // -1 marks a failed read, not a sharpness level.
            return _feature.GetSharpness(ptr) == ADLX_RESULT.ADLX_OK ? ADLX.intP_value(ptr) : -1;
        }
        finally
        {
            ADLX.delete_intP(ptr);
        }
    }

    /// <summary>
    /// Sets the RSR feature state as enabled/disabled.
    /// </summary>
    /// <param name="enabled">New state of feature. True for enabled and vice versa.</param>
    /// <returns>True, if the setting operation succeded. False, otherwise.</returns>
    public bool SetEnabled(bool enabled)
    {

        return _feature.SetEnabled(enabled) == ADLX_RESULT.ADLX_OK;
    }
    /// <summary>
    /// Sets the sharpening intensity level.
    /// </summary>
    /// <param name="sharpness">New intensity level.</param>
    /// <returns>True, if the setting operation succeded. False, otherwise.</returns>
    public bool SetSharpness(int sharpness)
    {
        // The value is passed through unchanged. A non-OK result comes back as false.
        return _feature.SetSharpness(sharpness) == ADLX_RESULT.ADLX_OK;
    }
}
