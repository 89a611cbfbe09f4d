/*
 * Reads CPU load, core clocks, temperature and power from the CPU hardware exposed by the shared
 * LhmHost. The constructor refreshes that hardware once, flattens its sensor tree and caches the
 * chosen sensors. Later calls only ask the host to refresh and then read those cached sensors.
 * UpdateFast, UpdateSlow and ReadPowerWatts pass 500, 1000 and 0 respectively to the host's
 * UpdateIfNeeded. UpdateSlow and ReadPowerWatts share one power lookup that falls back through
 * three sources and ranks sensors by a name score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibreHardwareMonitor.Hardware;

namespace BRITEZA.PlatformControl.Metrics
{
    /// <summary>
    /// CPU metrics read from LibreHardwareMonitor via shared LhmHost (non-blocking, throttled).
    /// </summary>
    public sealed class CpuMetricsReader
    {
        private const string PrimaryTempSensorName = "<primary-temperature-sensor>";
        private const string SecondaryTempSensorName = "<secondary-temperature-sensor>";

        private readonly LhmHost _host;

        // Choose the 'best' CPU hardware once (LHM may list multiple CPUs/APUs)
        private readonly IHardware? _cpu;
        private readonly ISensor? _loadSensor;
        // 提取 CPU 各核心的频率传感器
        private readonly ISensor[] _coreClockSensors;
        private readonly ISensor? _tempSensor;
        private readonly ISensor? _powerPackageSensor;
        private readonly IReadOnlyList<ISensor> _powerSensors;

        public bool IsSmuAvailable { get; private set; }

        public CpuMetricsReader(LhmHost host)
        {
            _host = host;
            _cpu = host.Cpu;
            if (_cpu is null) return;

            // Passing 0 here means the sensors hold values before the IsSmuAvailable check at the
            // end of the constructor reads them.
            _host.UpdateIfNeeded(_cpu, 0);

            // Flatten sensors once (includes sub-hardware)
            var sensors = EnumerateSensors(_cpu, includeSubHardware: true).ToList();

            // A Load sensor named exactly "CPU Total", ignoring case, wins; otherwise the first
            // Load sensor in enumeration order is used.
            _loadSensor = sensors.FirstOrDefault(s => s.SensorType == SensorType.Load && s.Name.Equals("CPU Total", StringComparison.OrdinalIgnoreCase))
                         ?? sensors.FirstOrDefault(s => s.SensorType == SensorType.Load);
            // This may be empty, and UpdateFast then reports 0 for both the average and the
            // maximum clock.
            _coreClockSensors = sensors.Where(s => s.SensorType == SensorType.Clock && s.Name.Contains("Core", StringComparison.OrdinalIgnoreCase)).ToArray();

            // The first temperature sensor matching any of the three names is taken in enumeration
            // order, so the three names are not ranked against each other.
            _tempSensor = sensors.FirstOrDefault(s => s.SensorType == SensorType.Temperature
                                                      && (s.Name.Contains(PrimaryTempSensorName, StringComparison.OrdinalIgnoreCase)
                                                          || s.Name.Contains("Package", StringComparison.OrdinalIgnoreCase)
                                                          || s.Name.Contains(SecondaryTempSensorName, StringComparison.OrdinalIgnoreCase)))
                         ?? sensors.FirstOrDefault(s => s.SensorType == SensorType.Temperature);

            // The best-scored sensor is kept even if its score is zero or negative, so any power
            // sensor at all makes this non-null.
            _powerPackageSensor = SelectPackagePowerSensor(_cpu, out var railSensors);
            _powerSensors = railSensors ?? Array.Empty<ISensor>();

            // These lookups feed only IsSmuAvailable. It is true when either sensor reads above
            // zero at construction, and a missing sensor or a null value counts as 0.
            var packagePowerSensor = sensors.FirstOrDefault(s => s.SensorType == SensorType.Power && s.Name.Contains("Package", StringComparison.OrdinalIgnoreCase));
            var smuTempSensor = sensors.FirstOrDefault(s => s.SensorType == SensorType.Temperature && s.Name.Contains(PrimaryTempSensorName, StringComparison.OrdinalIgnoreCase));

            // usability: if no smu_psm values => not available
            IsSmuAvailable = ((packagePowerSensor?.Value.GetValueOrDefault() ?? 0) > 0)
                             || ((smuTempSensor?.Value.GetValueOrDefault() ?? 0) > 0);
        }

        public (float Load, float Clock, float maxMhz) UpdateFast()
        {
            if (_cpu is null) return (0, 0, 0);

            _host.UpdateIfNeeded(_cpu, 500);

            // 总负载与各核心频率
            var clocks = _coreClockSensors
                .Select(s => s.Value.GetValueOrDefault())
                .Where(v => v > 0)
                .ToArray();

            float load = _loadSensor?.Value ?? 0;
            
            // Zero readings were dropped above, so core clocks of 3000, 4000 and 0 give an average
            // of 3500 and a maximum of 4000.
            float avgMhz = clocks.Length > 0 ? clocks.Average() : 0;
            float maxMhz = clocks.Length > 0 ? clocks.Max() : 0;

            return (load, avgMhz, maxMhz);
        }

        public (float TempC, float Watts) UpdateSlow()
        {
            // NaN for watts separates "no reading" from a real 0 W.
            if (_cpu is null) return (0, float.NaN);

            _host.UpdateIfNeeded(_cpu, 1000);
            return (_tempSensor?.Value ?? 0, TryReadPackagePowerWatts());
        }

        /// <summary>快速轮询 CPU 封装功率，供高频显示。</summary>
        public float ReadPowerWatts()
        {
            if (_cpu is null) return float.NaN;

            // Power changes quickly; always allow an immediate refresh.
            _host.UpdateIfNeeded(_cpu, 0);
            return TryReadPackagePowerWatts();
        }

        /// <summary>
        /// The order is the cached package sensor's value, then the sum of the rail sensors, then a
        /// fresh rescan of the top-level sensors. NaN is returned only when all three give nothing.
        /// </summary>
        private float TryReadPackagePowerWatts()
        {
            if (_cpu is null) return float.NaN;

            // Prefer the best-scored package power sensor if it has a value.
            if (_powerPackageSensor?.Value is { } packagePower)
                return packagePower;

            if (_powerSensors.Count > 0)
            {
                double sum = 0;
                int count = 0;
                foreach (var s in _powerSensors)
                {
                    // Null and negative rail readings are skipped, so rails of 12.5 and 30 W plus
                    // a null one sum to 42.5.
                    if (s.Value is { } v && v >= 0f)
                    {
                        sum += v;
                        count++;
                    }
                }
                if (count > 0) return (float)sum;
            }

            // Fallback: pick a plausible CPU package power sensor.
            var powerSensor = EnumerateSensors(_cpu, includeSubHardware: false)
                .Where(s => s.SensorType == SensorType.Power && s.Value is { } v && v >= 0f)
                .OrderByDescending(s => ScorePowerSensor(s.Name))
                .FirstOrDefault();

            // The rescan above leaves out sub-hardware, so it neither updates nor reads
            // sub-hardware sensors.
            return powerSensor?.Value ?? float.NaN;
        }

        private static ISensor? SelectPackagePowerSensor(IHardware hw, out IReadOnlyList<ISensor> railSensors)
        {
            var powerSensors = EnumerateSensors(hw, includeSubHardware: true)
                .Where(s => s.SensorType == SensorType.Power)
                .ToList();

            var best = powerSensors
                .OrderByDescending(s => ScorePowerSensor(s.Name))
                .FirstOrDefault();

            // Rails are taken from all power sensors, including the one chosen as best.
            railSensors = powerSensors.Where(s => LooksLikeVoltageRail(s.Name)).ToList();
            return best;
        }

        /// <summary>
        /// Scores add up. For example, "CPU Package" becomes "cpu package" and scores 1000 + 980 =
        /// 1980, while "CPU Total" scores 60.
        /// </summary>
        private static int ScorePowerSensor(string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return 0;
            var n = name.Trim().ToLowerInvariant();

            int score = 0;
            if (n.Contains("package")) score += 1000;
            if (n.Contains("cpu package")) score += 980;
            if (n.Contains("socket")) score += 950;
            if (n.Contains("chip")) score += 920;
            if (n.Contains("ppt")) score += 900;
            if (n.Contains("socket power")) score += 880;
            if (n.Contains("total")) score += 60;

            // Avoid picking per-rail voltage/current true-power sensors
            if (LooksLikeVoltageRail(n)) score -= 300;

            return score;
        }

        /// <summary>
        /// A name counts as a rail when it mentions vcore, vddp or voltage but none of the package
        /// power words. For example, "VDDP Power" is a rail and "Voltage Chip" is not.
        /// </summary>
        private static bool LooksLikeVoltageRail(string? name)
        {
            if (string.IsNullOrWhiteSpace(name)) return false;
            var n = name.ToLowerInvariant();

            var looksLikeVoltRail = n.Contains("vcore") || n.Contains("vddp") || n.Contains("voltage");
            var looksLikePower = n.Contains("cpu package") || n.Contains("chip") || n.Contains("ppt") || n.Contains("socket power");
            return looksLikeVoltRail && !looksLikePower;
        }

        /// <summary>
        /// This yields lazily and depth-first, with a node's own sensors first and then each
        /// sub-hardware's sensors.
        /// </summary>
        private static IEnumerable<ISensor> EnumerateSensors(IHardware hw, bool includeSubHardware)
        {
            if (hw.Sensors is { Length: > 0 })
                foreach (var s in hw.Sensors) yield return s;

            if (includeSubHardware && hw.SubHardware is { Length: > 0 })
                foreach (var sub in hw.SubHardware)
                {
                    // Each sub-hardware is updated whenever this enumeration is walked, and any
                    // exception from that update is ignored so the walk can go on.
                    try { sub.Update(); } catch { }
                    foreach (var s in EnumerateSensors(sub, includeSubHardware)) yield return s;
                }
        }
    }
}
