/*
 * Holds the shared power-limit state for the detected device and pushes it to the processor. The
 * static constructor reads the detected device and fills the minimum, maximum, middle and preset
 * limits, so every member sees device-specific values. Keyboard steps, direct sets and profile
 * changes all write currentTDP. The interactive paths go through RenderTDP, which throttles
 * hardware writes to one per 300 ms, while the profile, dynamic, sleep and test paths stop the
 * autopilot and call the processor directly. The processor is only obtained once Start or
 * StartAsync runs, so no limits reach hardware before then.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Devices;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Processor;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace BRITEZA.PlatformControl.Performance
{
    /// <summary>
    /// Three power limits in the same unit as the TDP fields; Calculate fills them with clamped
    /// values.
    /// </summary>
    public class TdpProfile
    {
        public float Slow { get; set; }
        public float Stapm { get; set; }
        public float Fast { get; set; }
    }
    public static class PerformanceManager
    {
        private static string CLASSNAME = "PerformanceManager";
        private static string CurrentDevice = "";

        /// <summary>
        /// A device matching none of the cases in CalculateTDPLimits keeps these minimum, maximum
        /// and middle values.
        /// </summary>
        public static float TDP_MIN = 10f;
        public static float TDP_MAX = 30f;
        public static float TDP_MID = 18f;

        /// <summary>
        /// These starting values are always replaced, because CalculateTDPLimits first sets 13, 17
        /// and 25 and device cases may then override them.
        /// </summary>
        public static float TDP_S_SILENT = 8f;
        public static float TDP_S_BALANCED = 15f;
        public static float TDP_S_PERFORMANCE = 20f;

        /// <summary>
        /// Midpoint used by SetBalancedTDP and recomputed by CalculateTDPLimits; for the default
        /// 10–30 range it becomes 10 + floor(20 / 2) = 20.
        /// </summary>
        public static float TDP_MIN_EFECT = 1f;

        /// <summary>
        /// Last requested limit, shared by the keyboard, direct and profile paths; a deferred
        /// render reads it when the delay ends, so it applies the latest value rather than the one
        /// that triggered it.
        /// </summary>
        public static float currentTDP = 0f;
        public static bool currentAFMF = false;
        /// <summary>
        /// Set by both Start and StartAsync; Start returns early once it is true.
        /// </summary>
        private static bool performanceStarted = false;
        /// <summary>
        /// Obtained from ProcessorManager on start; while it is null, rendering and profile changes
        /// skip the hardware call.
        /// </summary>
        private static IProcessor processor = null;

        // --- Async/Start-once implementation ---

        // Serializes InitializeAsync() calls
        private static readonly SemaphoreSlim _startGate = new(1, 1);

        // Marks whether start executed (fast-path)
        private static volatile bool _started = false;
        /// <summary>
        /// Guards StartAsync only; Start and InitializeAsync use their own flags.
        /// </summary>
        private static volatile bool _scheduled = false;

        // Signals when initialization is completed
        private static readonly TaskCompletionSource _ready =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Completes on the first call of either InitializeAsync or StartAsync; later TrySetResult
        /// calls have no effect.
        /// </summary>
        public static Task Ready => _ready.Task;

        public static async Task InitializeAsync(CancellationToken ct = default)
        {
            // The wait happens before the try, so a cancelled wait throws without releasing a gate
            // it never acquired.
            await _startGate.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                if (_started)
                    return;

                _started = true;
                _ready.TrySetResult();
            }
            catch (Exception ex)
            {
                _ready.TrySetException(ex);
                throw;
            }
            finally
            {
                _startGate.Release();
            }
        }
        /// <summary>
        /// Runs once, before first use of any member, so the limits match the detected device
        /// before any TDP call.
        /// </summary>
        static PerformanceManager()
        {
            CurrentDevice = ZDDeviceManager.GetDetectedDevice();
            CalculateTDPLimits();
        }
        /// <summary>
        /// MinValue makes the first render always pass the throttle check.
        /// </summary>
        private static DateTime _lastTime = DateTime.MinValue;
        private static volatile bool _renderDeferred = false;
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Contains no await, so it completes synchronously; a later Start call returns early
        /// because performanceStarted is set.
        /// </summary>
        public static async Task StartAsync(CancellationToken ct = default)
        {
            if (_scheduled)
                return;

            _scheduled = true;

            processor = ProcessorManager.GetProcessor();

            performanceStarted = true;

            PlatformLog.Log(CLASSNAME + " - >  Performance Manager Started");

            // Opcional: señal de “listo”
            _ready.TrySetResult();
        }
        /// <summary>
        /// Synchronous counterpart of StartAsync, guarded by performanceStarted; it does not
        /// complete Ready.
        /// </summary>
        public static void Start()
        {
            if (performanceStarted) return;

            processor = ProcessorManager.GetProcessor();
            performanceStarted = true;
            PlatformLog.Log(CLASSNAME + " - >  Performance Manager Started");
        }
        /// <summary>
        /// Resets the three presets, then overrides them per device; the ACE and generic cases keep
        /// the reset presets and change only the range, and an unmatched device keeps the previous
        /// range.
        /// </summary>
        public static void CalculateTDPLimits()
        {
            TDP_S_SILENT = 13f;
            TDP_S_BALANCED = 17f;
            TDP_S_PERFORMANCE = 25f;
            switch (CurrentDevice)
            {
                case ZDConstant.ZD_GO_S:
                    {
                        TDP_MIN = 7f;
                        TDP_MAX = 30f;
                        TDP_MID = 18f;
                        TDP_S_SILENT = 8f;
                        TDP_S_BALANCED = 18f;
                        TDP_S_PERFORMANCE = 25f;
                        break;
                    }
                case ZDConstant.ZD_GO_1:
                    {
                        TDP_MIN = 5f;
                        TDP_MAX = 30f;
                        TDP_MID = 15f;
                        TDP_S_SILENT = 6f;
                        TDP_S_BALANCED = 15f;
                        TDP_S_PERFORMANCE = 25f;
                        break;
                    }
                case ZDConstant.ZD_GO_2:
                    {
                        TDP_MIN = 5f;
                        TDP_MAX = 40f;
                        TDP_MID = 16f;
                        TDP_S_SILENT = 8f;
                        TDP_S_BALANCED = 16f;
                        TDP_S_PERFORMANCE = 20f;
                        break;
                    }
                case ZDConstant.ZD_GO_UG:
                case ZDConstant.ZD_GO_UG_X:
                    {
                        TDP_MIN = 9f;
                        TDP_MAX = 30f;
                        TDP_MID = 15f;
                        TDP_S_SILENT = 6f;
                        TDP_S_BALANCED = 15f;
                        TDP_S_PERFORMANCE = 25f;
                        break;
                    }
                case ZDConstant.ZD_GO_ACE:
                case ZDConstant.ZD_GO_ACE_X:
                    {
                        TDP_MIN = 9f;
                        TDP_MAX = 30f;
                        TDP_MID = 17f;

                        break;
                    }
                case ZDConstant.ZD_GO_UGA:
                    {
                        TDP_MIN = 6f;
                        TDP_MAX = 15f;
                        TDP_MID = 10f;
                        TDP_S_SILENT = 7f;
                        TDP_S_BALANCED = 10f;
                        TDP_S_PERFORMANCE = 15f;
                        break;
                    }
                case ZDConstant.ZD_GO_H:
                    {
                        TDP_MIN = 10f;
                        TDP_MAX = 93f;
                        TDP_MID = 55f;
                        TDP_S_SILENT = 35f;
                        TDP_S_BALANCED = 47f;
                        TDP_S_PERFORMANCE = 90f;
                        break;
                    }
                case ZDConstant.ZD_GENERIC:
                case ZDConstant.ZD_GENERIC_2:
                case ZDConstant.ZD_GENERIC_3:
                case ZDConstant.ZD_GENERIC_4:
                case ZDConstant.ZD_GENERIC_5:
                    {
                        TDP_MIN = 5f;
                        TDP_MAX = 30f;
                        TDP_MID = 16f;
                        break;
                    }
            }


            // Minimum plus half the span rounded down, e.g. ZD_GO_1: 5 + floor(25 / 2) = 17,
            // ZD_GO_S: 7 + floor(23 / 2) = 18.
            TDP_MIN_EFECT = TDP_MIN + (float)Math.Floor((TDP_MAX - TDP_MIN) / 2);
        }

        /// <summary>
        /// Steps by one only while above the minimum; a fractional value can step below it, e.g.
        /// 5.5 → 4.5 with minimum 5, which Calculate later clamps back to 5.
        /// </summary>
        public static void DecreaseTDP()
        {
            if (currentTDP > TDP_MIN)
            {
                currentTDP--;
                PlatformLog.Log(CLASSNAME + " - >  DecreaseTDP by keyboard -> " + currentTDP);
                RenderTDP();
            }
        }

        /// <summary>
        /// Mirror of DecreaseTDP with the maximum as upper bound; each accepted step goes through
        /// the throttled render.
        /// </summary>
        public static void IncrementTDP()
        {
            if (currentTDP < TDP_MAX)
            {
                currentTDP++;
                PlatformLog.Log(CLASSNAME + "  - >  IncrementTDP by keyboard -> " + currentTDP);
                RenderTDP();
            }
        }

        /// <summary>
        /// Uses the range midpoint TDP_MIN_EFECT, not the TDP_S_BALANCED preset.
        /// </summary>
        public static void SetBalancedTDP()
        {
            currentTDP = TDP_MIN_EFECT;
            RenderTDP();
        }

        /// <summary>
        /// Stores the value unclamped; clamping to the device range happens only in Calculate
        /// during rendering.
        /// </summary>
        public static void SetTDP(double tdp)
        {
            currentTDP = (float)tdp;
            RenderTDP();
        }
        /// <summary>
        /// Applies currentTDP only when global TDP control is on and the device is not
        /// ZD_SIN_CONTROL; calls within 300 ms of the last write are coalesced into one delayed
        /// retry.
        /// </summary>
        private static void RenderTDP()
        {
            if (!ProfileRuntime.Global.ControlTDP)
            {
                PlatformLog.Log(CLASSNAME + "  - >  ¿ tdpcontrol - > False");
                return;
            }

            if (CurrentDevice == ZDConstant.ZD_SIN_CONTROL)
            {
                PlatformLog.Log(CLASSNAME + "  - >  Setting TDP limitation to -> " + ZDConstant.ZD_SIN_CONTROL);
                return;
            }

            if (DateTime.Now - _lastTime < Interval)
            {
                PlatformLog.Log(CLASSNAME + "  - >  Setting TDP  deferred by 300 mls");
                // Only one retry is pending at a time; extra calls during the window just return,
                // and the retry later applies whatever currentTDP holds then.
                if (!_renderDeferred)
                {
                    _renderDeferred = true;
                    // The continuation runs after the delay and clears the flag before
                    // re-entering, so it can schedule another retry if a write happened in
                    // between.
                    Task.Delay(Interval).ContinueWith(_ => { _renderDeferred = false; RenderTDP(); });
                }
                return;
            }

            if (processor != null)
            {
                // Example with range 5–30: 28 gives Stapm 25.2, sent as 25 after the int cast,
                // Slow 28, and Fast 35 clamped to 30.
                TdpProfile profile = Calculate(currentTDP, 0.9f, 1.25f);
                processor.SetTDP((int)profile.Stapm, (int)profile.Slow, (int)profile.Fast);
            }

            // Updated even when the processor is null, so the throttle still applies before start.
            _lastTime = DateTime.Now;
        }


        /// <summary>
        /// Clamps the input first, then scales and clamps each derived limit to the same range, so
        /// all three stay within TDP_MIN..TDP_MAX; e.g. 5 * 0.9 = 4.5 is clamped back to 5.
        /// </summary>
        public static TdpProfile Calculate(float slow, float stapmFactor = 1.0f, float fastFactor = 1.25f)
        {
            slow = Math.Clamp(slow, TDP_MIN, TDP_MAX);

            float stapm = slow * stapmFactor;
            float fast = slow * fastFactor;

            // asegurar que no te pases del rango físico
            stapm = Math.Clamp(stapm, TDP_MIN, TDP_MAX);
            fast = Math.Clamp(fast, TDP_MIN, TDP_MAX);

            return new TdpProfile
            {
                Slow = slow,
                Stapm = stapm,
                Fast = fast
            };
        }

        /// <summary>
        /// Returns Slow, Stapm, Fast in that index order, which SetTDPByProfile relies on; e.g. 16
        /// in range 5–40 gives 16, 14.4, 20.
        /// </summary>
        public static double[] GetSilentValues()
        {
            double[] vals = new double[3];

            TdpProfile result = Calculate(TDP_S_SILENT, 0.9f, 1.25f);
            vals[0] = result.Slow;
            vals[1] = result.Stapm;
            vals[2] = result.Fast;
            return vals;
        }

        public static double[] GetBalancedValues()
        {
            double[] vals = new double[3];
            TdpProfile result = Calculate(TDP_S_BALANCED, 0.9f, 1.25f);
            vals[0] = result.Slow;
            vals[1] = result.Stapm;
            vals[2] = result.Fast;
            return vals;
        }

        public static double[] GetPerformanceValues()
        {
            double[] vals = new double[3];
            TdpProfile result = Calculate(TDP_S_PERFORMANCE, 0.9f, 1.25f);
            vals[0] = result.Slow;
            vals[1] = result.Stapm;
            vals[2] = result.Fast;
            return vals;
        }

        /// <summary>
        /// Based on TDP_MID; its callers use only index 0, the clamped middle value.
        /// </summary>
        public static double[] GetAutoPilotValues()
        {
            double[] vals = new double[3];

            TdpProfile result = Calculate(TDP_MID, 0.9f, 1.25f);
            vals[0] = result.Slow;
            vals[1] = result.Stapm;
            vals[2] = result.Fast;

            return vals;
        }

        /// <summary>
        /// Stops the autopilot, picks the three limits for the effective profile mode and sends
        /// them in stapm, slow, fast order; unlike RenderTDP it neither checks global TDP control
        /// nor throttles.
        /// </summary>
        public static void SetTDPByProfile()
        {
            if (CurrentDevice == ZDConstant.ZD_SIN_CONTROL) return;
            AutoPilotManager.StopAutoPilot();
            double stapm_val = 0;
            double slow_val = 0;
            double fast_val = 0;
            PlatformLog.Log($"{CLASSNAME} - >  SetTDPByProfile {ProfileRuntime.Effective.TDPMode} - > game status {AppStatusManager.AppStatus}");
            switch (ProfileRuntime.Effective.TDPMode)
            {
                case ZDConstant.TDP_SILENT:
                    {
                        double[] values = GetSilentValues();
                        slow_val = values[0];
                        stapm_val = values[1];
                        fast_val = values[2];
                        break;
                    }

                case ZDConstant.TDP_BALANCED:
                    {
                        double[] values = GetBalancedValues();
                        slow_val = values[0];
                        stapm_val = values[1];
                        fast_val = values[2];
                        break;
                    }

                case ZDConstant.TDP_PERFORMANCE:
                    {
                        double[] values = GetPerformanceValues();
                        slow_val = values[0];
                        stapm_val = values[1];
                        fast_val = values[2];
                        break;
                    }

                case ZDConstant.TDP_AUTOMATIC:
                    {
                        double[] values = GetAutoPilotValues();
                        (slow_val, stapm_val, fast_val) = (values[0], values[0], values[0]);

                        // Automatic mode applies the middle value to all three limits and restarts
                        // the autopilot only while a game is playing.
                        if (AppStatusManager.AppStatus == AppStatusManager.GameState.Playing)
                        {
                            AutoPilotManager.StartAutoPilot();
                        }
                        break;
                    }

                case ZDConstant.TDP_CUSTOM:
                    {
                        // Custom values are sent as given, without Calculate's clamping; the int
                        // casts truncate any fraction.
                        slow_val = ProfileRuntime.Effective.TDPVal;
                        stapm_val = ProfileRuntime.Effective.TDPVal;
                        fast_val = ProfileRuntime.Effective.TDPVal;
                        break;
                    }
            }
            // Keeps currentTDP in step, so later keyboard steps start from the profile's slow
            // value.
            currentTDP = (float)slow_val;
            PlatformLog.Log($"{CLASSNAME} - >  CurrentDevice {CurrentDevice} Profile --> {ProfileRuntime.Effective.TDPMode} Stapm --> {stapm_val} , Slow --> {slow_val} , Fast --> {fast_val}");
            processor?.SetTDP((int)stapm_val, (int)slow_val, (int)fast_val);
        }

        /// <summary>
        /// Same limits as automatic mode, but it requires global TDP control and stops the
        /// autopilot only after both checks pass.
        /// </summary>
        public static void UseDynamicTDP()
        {

            if (CurrentDevice == ZDConstant.ZD_SIN_CONTROL) return;

            if (!ProfileRuntime.Global.ControlTDP)
            {
                PlatformLog.Log(CLASSNAME + " - >  ¿TDPControl? --> False ");
                return;
            }

            AutoPilotManager.StopAutoPilot();

            double[] values = GetAutoPilotValues();
            double stapm_val = values[0];
            double slow_val = values[0];
            double fast_val = values[0];

            currentTDP = (float)slow_val;

            PlatformLog.Log($"{CLASSNAME} - >  TDP Dinámico ({CurrentDevice}) Stapm --> {stapm_val} , Slow --> {slow_val} , Fast --> {fast_val}");
            processor?.SetTDP((int)stapm_val, (int)slow_val, (int)fast_val);
            if (AppStatusManager.AppStatus == AppStatusManager.GameState.Playing)
            {
                AutoPilotManager.StartAutoPilot();
            }
        }

        /// <summary>
        /// Drops all three limits to the device minimum; since they are equal, the argument order
        /// in the call has no effect.
        /// </summary>
        public static void SleepTDPValues()
        {
            AutoPilotManager.StopAutoPilot();
            double stapm_val = 0;
            double slow_val = 0;
            double fast_val = 0;


            fast_val = TDP_MIN;
            stapm_val = TDP_MIN;
            slow_val = TDP_MIN;

            PlatformLog.Log($"{CLASSNAME} - >  {CurrentDevice} Reposo < --- ");
            processor?.SetTDP((int)stapm_val, (int)fast_val, (int)slow_val);
        }

        /// <summary>
        /// Sets all three limits to five below the maximum, e.g. 93 - 5 = 88 on ZD_GO_H;
        /// GetTDPPerformanceTestValue returns the same number truncated.
        /// </summary>
        public static void SetTDPForPerformanceTest()
        {
            AutoPilotManager.StopAutoPilot();

            double stapm_val = 0;
            double slow_val = 0;
            double fast_val = 0;

            var val= TDP_MAX - 5f;
            fast_val = val;
            stapm_val = val;
            slow_val = val;

            PlatformLog.Log($"{CLASSNAME} - >  {CurrentDevice} -> TEST HARDWARE => {val} -> Fast, STAPM, Slow");
            processor?.SetTDP((int)stapm_val, (int)fast_val, (int)slow_val);
        }

        public static int GetTDPPerformanceTestValue()
        {
            return (int) (TDP_MAX - 5f);
        }
    }
}
