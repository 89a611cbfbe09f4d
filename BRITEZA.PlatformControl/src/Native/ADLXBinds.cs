/*
 * Wraps AMD ADLX calls in static helpers that read or change GPU features (Anti-Lag, Radeon Super
 * Resolution, Fluid Motion Frames, Boost, Image Sharpening) and read current GPU metrics. Private
 * Get* helpers allocate a SWIG pointer holder, ask the settings or monitoring service to fill it,
 * return the interface on ADLX_OK or null otherwise, and delete the holder in finally. Each public
 * method calls one of those helpers on every call, with nothing cached, then hands the interface
 * to a feature class or reads one metric from it. Lookup failures come back as null, then false or
 * 0; GetGPUMetrics is the one helper that lets exceptions through.
 */
using ha;
using System;
using System.Net.Mime;
using BRITEZA.PlatformControl.Hardware.GPU.AMDFeatures;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using AMD.ADLX;

namespace BRITEZA.PlatformControl.Hardware.GPU
{
    public static class ADLXBinds
    {
        /// <summary>
        /// Tag written in brackets at the start of the Anti-Lag, Boost and Image Sharpening log
        /// lines.
        /// </summary>
        private static string AMDF_LOG = ir.Da();
        #region AMD Bindings
        /// <summary>
        /// Returns the RSR interface, or null when ADLX returns anything but ADLX_OK or the call
        /// throws; the exception is dropped without logging.
        /// </summary>
        private static IADLX3DRadeonSuperResolution? GetRadeonSuperResolution(IADLX3DSettingsServices _settings)
        {
            SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution _rsrp = ADLX.new_RSRP_Ptr();
            try
            {
                if (_settings.GetRadeonSuperResolution(_rsrp) != ADLX_RESULT.ADLX_OK)
                    return null;
                
                return ADLX.RSRP_Ptr_value(_rsrp);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Runs on every exit, including the early null return and the catch, so the holder
                // allocated on entry is freed exactly once.
                ADLX.delete_RSRP_Ptr(_rsrp);
                // Keeps the settings wrapper reachable until the native call has finished, so it
                // cannot be collected while that call is still running.
                GC.KeepAlive(_settings);
            }
        }
        
        /// <summary>
        /// Takes IADLX3DSettingsServices1 rather than the base settings interface because the Fluid
        /// Motion Frames getter is called on that type.
        /// </summary>
        private static IADLX3DAMDFluidMotionFrames? GetAMDFluidMotionFrames(IADLX3DSettingsServices1 _settings)
        {
            SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames _afmfp = ADLX.new_AFMFP_Ptr();
            try
            {
                if (_settings.GetAMDFluidMotionFrames(_afmfp) != ADLX_RESULT.ADLX_OK)
                    return null;
                
                return ADLX.AFMFP_Ptr_value(_afmfp);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                ADLX.delete_AFMFP_Ptr(_afmfp);
                GC.KeepAlive(_settings);
            }
        }
        
        /// <summary>
        /// Unlike its sibling helpers, this one logs the ADLX result by name and number before
        /// checking it, and logs exception message and stack trace instead of dropping them.
        /// </summary>
        private static IADLX3DAntiLag? GetAntiLag(IADLXGPU _gpu, IADLX3DSettingsServices _settings)
        {
            SWIGTYPE_p_p_adlx__IADLX3DAntiLag _antilagp = ADLX.new_AntiLagP_Ptr();
            try
            {
                var result = _settings.GetAntiLag(_gpu, _antilagp);
                PlatformLog.Log($"[{AMDF_LOG}] Radeon Anti-Lag -> {result} ({(int)result})");
                if (result != ADLX_RESULT.ADLX_OK)
                    return null;
                
                return ADLX.AntiLagP_Ptr_value(_antilagp);
            }
            catch (Exception ex)
            {
                PlatformLog.LogError($"[{AMDF_LOG}][Error] Radeon Anti-Lag -> {ex.Message} {ex.StackTrace}");
            }
            finally
            {
                ADLX.delete_AntiLagP_Ptr(_antilagp);
                GC.KeepAlive(_settings);
            }

            // Reached only after an exception, once the finally block has freed the holder.
            return null;
        }

        /// <summary>
        /// Logs the result like Anti-Lag, but an exception becomes null with no log line.
        /// </summary>
        private static IADLX3DBoost? GetBoost(IADLXGPU _gpu, IADLX3DSettingsServices _settings)
        {
            SWIGTYPE_p_p_adlx__IADLX3DBoost _boostp = ADLX.new_BoostP_Ptr();
            try
            {
                var result = _settings.GetBoost(_gpu, _boostp);
                PlatformLog.Log($"[{AMDF_LOG}] Radeon Boost -> {result} ({(int)result})");
                if (result != ADLX_RESULT.ADLX_OK)
                    return null;
                
                return ADLX.BoostP_Ptr_value(_boostp);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                ADLX.delete_BoostP_Ptr(_boostp);
                GC.KeepAlive(_settings);
            }
        }
        
        /// <summary>
        /// Same pattern as GetBoost: the result is logged, and an exception becomes null with no
        /// log line.
        /// </summary>
        private static IADLX3DImageSharpening? GetImageSharpening(IADLXGPU _gpu, IADLX3DSettingsServices _settings)
        {
            SWIGTYPE_p_p_adlx__IADLX3DImageSharpening _iss = ADLX.new_SharpeningP_Ptr();
            try
            {
                var result = _settings.GetImageSharpening(_gpu, _iss);
                PlatformLog.Log($"[{AMDF_LOG}] Image Sharpening -> {result} ({(int)result})");
                if (result != ADLX_RESULT.ADLX_OK)
                    return null;
                
                return ADLX.SharpeningP_Ptr_value(_iss);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                ADLX.delete_SharpeningP_Ptr(_iss);
                GC.KeepAlive(_settings);
            }
        }
        
        /// <summary>
        /// Has no catch, so an exception from the monitoring call reaches the public metric method
        /// and its caller. Each call takes a fresh metrics snapshot.
        /// </summary>
        private static IADLXGPUMetrics? GetGPUMetrics(IADLXGPU _gpu, IADLXPerformanceMonitoringServices _monitoring)
        {
            SWIGTYPE_p_p_adlx__IADLXGPUMetrics _metricsp = ADLX.new_metricsP_Ptr();
            try
            {
                if (_monitoring.GetCurrentGPUMetrics(_gpu, _metricsp) == ADLX_RESULT.ADLX_OK)
                    return ADLX.metricsP_Ptr_value(_metricsp);

                return null;
            }
            finally
            {
                ADLX.delete_metricsP_Ptr(_metricsp);
            }
        }
        
        /// <summary>
        /// Wraps a feature in the adapter type TAdapter and passes the adapter to act. Returns
        /// false without calling act when the feature is null.
        /// </summary>
        private static bool GetAmdFeature<TFeature, TAdapter>(
            TFeature? feature,
            Func<IADLXSwitchableFeature, bool> act)
            where TFeature : class
            where TAdapter : IADLXSwitchableFeature
        {
            if (feature == null) return false;

            // Activator needs a public TAdapter constructor that accepts the feature object; if
            // none exists, CreateInstance throws instead of returning false.
            var adapter = (IADLXSwitchableFeature)Activator.CreateInstance(typeof(TAdapter), feature)!;
            return act(adapter); 
        }
        
        /// <summary>
        /// Same as GetAmdFeature, but a null feature gives null, so callers can tell a missing
        /// feature apart from any integer act returns.
        /// </summary>
        private static int? GetAmdValue<TFeature, TAdapter>(
            TFeature? feature,
            Func<IADLXSwitchableFeature, int> act)
            where TFeature : class
            where TAdapter : IADLXSwitchableFeature
        {
            if (feature == null) return null;

            var adapter = (IADLXSwitchableFeature)Activator.CreateInstance(typeof(TAdapter), feature)!;
            return act(adapter);
        }
        #endregion
        
        #region Utils

        /// <summary>
        /// Each call looks Anti-Lag up again and writes a log line for it, so checking support,
        /// reading and setting costs three native lookups and three log lines.
        /// </summary>
        public static bool GetAntiLagEnabled(IADLXGPU gpu, IADLX3DSettingsServices settings)
        {
            var _antilag = GetAntiLag(gpu, settings);

            // The && skips creating AntiLagFeature when the lookup failed, so a missing interface
            // reads as disabled.
            return _antilag != null && new AntiLagFeature(_antilag).IsEnabled();
        }

        public static bool SetAntiLag(IADLXGPU gpu, IADLX3DSettingsServices settings, bool newValue)
        {
            var _antilag = GetAntiLag(gpu, settings);

            // False means either that the lookup failed or that AntiLagFeature reported the set
            // failed; the two cases look the same to the caller.
            return _antilag != null && new AntiLagFeature(_antilag).SetEnabled(newValue);
        }

        public static bool AntiLagSupported(IADLXGPU gpu, IADLX3DSettingsServices settings)
        {
            var _antilag = GetAntiLag(gpu, settings);
            
            return _antilag != null && new AntiLagFeature(_antilag).IsSupported();
        }

        public static bool GetRSR(IADLX3DSettingsServices settings)
        {
            var _rsr = GetRadeonSuperResolution(settings);
            
            return _rsr != null && new RSRFeature(_rsr).IsEnabled();
        }

        public static bool SetRSR(IADLX3DSettingsServices settings, bool newValue)
        {
            var _rsr = GetRadeonSuperResolution(settings);
            
            return _rsr != null && new RSRFeature(_rsr).SetEnabled(newValue);
        }

        public static bool RSRSupported(IADLX3DSettingsServices settings)
        {
            var _rsr = GetRadeonSuperResolution(settings);
            
            // RSR support counts only when the probe returns AvailableNow; any other
            // FeatureProbeState gives false, unlike the bool IsSupported of the other features.
            return _rsr != null && new RSRFeature(_rsr).IsSupported() == FeatureProbeState.AvailableNow;
        }

        public static int? GetRSRSharpness(IADLX3DSettingsServices settings)
        {
            var _rsr = GetRadeonSuperResolution(settings);
            
            if (_rsr != null)
            {
                return new RSRFeature(_rsr).GetSharpness(); 
            }
            
            // A failed lookup gives 0, not null, so it looks the same as a real sharpness of 0.
            return 0;
        }

        public static bool SetRSRSharpness(IADLX3DSettingsServices settings, int sharpness)
        {
            var _rsr = GetRadeonSuperResolution(settings);
            
            if (_rsr != null)
            {
                // The sharpness value goes to RSRFeature unchanged; no range check is done here.
                return new RSRFeature(_rsr).SetSharpness(sharpness); 
            }
            
            return false;
        }
    
        /// <summary>
        /// The Fluid Motion Frames methods need the Services1 settings object and take no GPU
        /// argument, like RSR.
        /// </summary>
        public static bool GetAFMF(IADLX3DSettingsServices1 settings)
        {
            var _afmf = GetAMDFluidMotionFrames(settings);
            
            return _afmf != null && new AFMFFeature(_afmf).IsEnabled();
        }
        
        public static bool SetAFMF(IADLX3DSettingsServices1 settings, bool newValue)
        {
            var _afmf = GetAMDFluidMotionFrames(settings);
            
            // A failed lookup gives false, the same as a rejected set.
            return _afmf != null && new AFMFFeature(_afmf).SetEnabled(newValue);
        }
        
        public static bool AFMFSupported(IADLX3DSettingsServices1 settings)
        {
            var _afmf = GetAMDFluidMotionFrames(settings);
            
            return _afmf != null && new AFMFFeature(_afmf).IsSupported();
        }

        public static bool GetBoostEnabled(IADLXGPU gpu, IADLX3DSettingsServices settings)
        {
            var _boost = GetBoost(gpu, settings);

            // A failed lookup reads as Boost disabled, the same as the feature being off.
            return _boost != null && new BoostFeature(_boost).IsEnabled();
        }

        public static bool SetBoost(IADLXGPU gpu, IADLX3DSettingsServices settings, bool newValue)
        {
            var _boost = GetBoost(gpu, settings);

            return _boost != null && new BoostFeature(_boost).SetEnabled(newValue);
        }

        public static bool BoostSupported(IADLXGPU gpu, IADLX3DSettingsServices settings)
        {
            var _boost = GetBoost(gpu, settings);
            
            // A failed lookup or a feature that reports no support both give false.
            return _boost != null && new BoostFeature(_boost).IsSupported();
        }

        public static bool GetImageSharpeningEnabled(IADLXGPU gpu, IADLX3DSettingsServices settings)
        {
            var _iss =  GetImageSharpening(gpu, settings);
            
            return _iss != null && new ImageSharpeningFeature(_iss).IsEnabled();
        }

        public static bool SetImageSharpening(IADLXGPU gpu, IADLX3DSettingsServices settings, bool newValue)
        {
            var _iss =  GetImageSharpening(gpu, settings);
            
            return _iss != null && new ImageSharpeningFeature(_iss).SetEnabled(newValue);
        }
        
        public static bool ImageSharpeningSupported(IADLXGPU gpu, IADLX3DSettingsServices settings)
        {
            var _iss =  GetImageSharpening(gpu, settings);
            
            return _iss != null && new ImageSharpeningFeature(_iss).IsSupported();
        }

        public static int? GetImageSharpeningSharpness(IADLXGPU gpu, IADLX3DSettingsServices settings)
        {
            var _iss =  GetImageSharpening(gpu, settings);

            if (_iss != null)
            {
                return new ImageSharpeningFeature(_iss).GetSharpness();
            }
            
            // Like the RSR sharpness getter, a failed lookup gives 0 rather than null.
            return 0;
        }

        public static bool SetImageSharpeningSharpness(IADLXGPU gpu, IADLX3DSettingsServices settings, int sharpness)
        {
            var _iss =  GetImageSharpening(gpu, settings);

            if (_iss != null)
            {
                // Sharpness goes to ImageSharpeningFeature with no range check here.
                return new ImageSharpeningFeature(_iss).SetSharpness(sharpness);
            }
            
            return false;
        }

        /// <summary>
        /// Each metric method takes its own snapshot, so usage and temperature read one after the
        /// other can come from different moments.
        /// </summary>
        public static double GetGPUUsage(IADLXGPU gpu, IADLXPerformanceMonitoringServices _monitoring)
        {
            var _metrics = GetGPUMetrics(gpu, _monitoring);
            // No metrics gives 0; a failed read also gives 0, so an idle GPU and a failure both
            // show as 0.
            if (_metrics == null) return 0;
            SWIGTYPE_p_double _gpuU = ADLX.new_doubleP();
            try
            {
                var result = _metrics.GPUUsage(_gpuU);
                if (result != ADLX_RESULT.ADLX_OK)
                    return 0;
                return ADLX.doubleP_value(_gpuU); // GPU Usage
            }
            finally
            {
                // Frees the double holder on both the success path and the early 0 return.
                ADLX.delete_doubleP(_gpuU);
            }
        }

        /// <summary>
        /// Reads VRAM into a SWIG int holder; the value is returned as ADLX reports it, with no
        /// unit conversion.
        /// </summary>
        public static int GetGPUVRAM(IADLXGPU gpu, IADLXPerformanceMonitoringServices _monitoring)
        {
            var _metrics = GetGPUMetrics(gpu, _monitoring);
            if (_metrics == null) return 0;
            SWIGTYPE_p_int _gpuVU = ADLX.new_intP();
            try
            {
                var result = _metrics.GPUVRAM(_gpuVU);
                if (result != ADLX_RESULT.ADLX_OK)
                    return 0;
                return ADLX.intP_value(_gpuVU); // GPU VRAM Usage
            }
            finally
            {
                ADLX.delete_intP(_gpuVU);
            }
        }
        
        public static double GetGPUTemperature(IADLXGPU gpu, IADLXPerformanceMonitoringServices _monitoring)
        {
            var _metrics = GetGPUMetrics(gpu, _monitoring);
            if (_metrics == null) return 0;
            SWIGTYPE_p_double _gpuTemp = ADLX.new_doubleP();
            try
            {
                var result = _metrics.GPUTemperature(_gpuTemp);
                if (result != ADLX_RESULT.ADLX_OK)
                    return 0;
                return ADLX.doubleP_value(_gpuTemp); // GPU Temperature
            }
            finally
            {
                ADLX.delete_doubleP(_gpuTemp);
            }
        }
    
        /// <summary>
        /// Clock speed uses an int holder and follows the same pattern: 0 on a missing snapshot or
        /// a non-OK result.
        /// </summary>
        public static int GetGPUClock(IADLXGPU gpu, IADLXPerformanceMonitoringServices _monitoring)
        {
            var _metrics = GetGPUMetrics(gpu, _monitoring);
            if (_metrics == null) return 0;
            SWIGTYPE_p_int _gpuClock = ADLX.new_intP();
            try
            {
                var result = _metrics.GPUClockSpeed(_gpuClock);
                if (result != ADLX_RESULT.ADLX_OK)
                    return 0;
                return ADLX.intP_value(_gpuClock); // Core Clock
            }
            finally
            {
                ADLX.delete_intP(_gpuClock);
            }
        }
        
        /// <summary>
        /// Power is read as a double; 0 stands for both a missing snapshot and a failed read.
        /// </summary>
        public static double GetGPUTotalPower(IADLXGPU gpu, IADLXPerformanceMonitoringServices _monitoring)
        {
            var _metrics = GetGPUMetrics(gpu, _monitoring);
            if (_metrics == null) return 0;
            SWIGTYPE_p_double _gpuTotalPower = ADLX.new_doubleP();
            try
            {
                var result = _metrics.GPUPower(_gpuTotalPower);
                if (result != ADLX_RESULT.ADLX_OK)
                    return 0;
                return ADLX.doubleP_value(_gpuTotalPower); // Total Power
            }
            finally
            {
                ADLX.delete_doubleP(_gpuTotalPower);
            }
        }
        #endregion
    }
}
