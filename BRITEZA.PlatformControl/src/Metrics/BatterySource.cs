using System;
using System.Linq;
using LibreHardwareMonitor.Hardware;
using BRITEZA.PlatformControl.Interface;

namespace BRITEZA.PlatformControl.Metrics
{
    /// <summary>
    /// Reads battery sensors; every getter returns null when no battery hardware was found at
    /// construction.
    /// </summary>
    public sealed class BatterySource : IBatterySource, IDisposable
    {
        private readonly LhmHost _host;
        private IHardware? _bat;
        private ISensor? _sRate, _sI, _sV, _sCap;
        private double _lastW;
        private bool _hasLast;
        private const double ALPHA = 0.25;

        public BatterySource(LhmHost host)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _bat = _host.Battery;
            if (_bat != null)
            {
                _host.UpdateIfNeeded(_bat);
                var s = _bat.Sensors;
                // Sensors are resolved once here, so sensors that appear later are never picked
                // up.
                _sRate = s.FirstOrDefault(x => x.SensorType == SensorType.Power);
                _sCap  = s.FirstOrDefault(x => x.SensorType == SensorType.Energy && (x.Name.Contains(ha.ir.Hp(), StringComparison.OrdinalIgnoreCase) || x.Name.Contains(ha.ir.HQ(), StringComparison.OrdinalIgnoreCase)));
                _sI    = s.FirstOrDefault(x => x.SensorType == SensorType.Current);
                _sV    = s.FirstOrDefault(x => x.SensorType == SensorType.Voltage);
            }
        }

        /// <summary>
        /// Values above 300 are taken as milliwatts, e.g. 15000 becomes 15 W.
        /// </summary>
        private double ToW(double v) => (v > 300) ? (v / 1000.0) : v; // 粗略防护（有些机器返回 mW）

        public double? TryGetBatteryCap()
        {
            if (_bat == null)
                return null;

            _host.UpdateIfNeeded(_bat);
            var v = _sCap?.Value;
            return v.HasValue ? ToW(v.Value) : null;
        }

        public double? TryGetDischargeRateW()
        {
            if (_bat == null) return null;
            _host.UpdateIfNeeded(_bat);

            // 1) 直接 Power
            if (_sRate?.Value is float f1)
            {
                // Zero, negative or tiny readings return null without touching the smoothed value.
                if (f1 <= 0.1) return null;
                return Smooth(f1);
            }

            // 2) I x V
            var i = _sI?.Value;
            var v = _sV?.Value;
            // Used only when there is no power sensor or it has no value.
            if (i.HasValue && v.HasValue)
            {
                var w = v.Value * i.Value;
                if (w <= 0.1) return null;
                return Smooth(w);
            }

            return null;
        }

        private double Smooth(double w)
        {
            // The first reading seeds the average. After that, with ALPHA 0.25, last 20 and new 12
            // give 18.
            if (!_hasLast) { _hasLast = true; _lastW = w; return _lastW; }
            _lastW = ALPHA * w + (1 - ALPHA) * _lastW;
            return _lastW;
        }

        public void Dispose() { }
    }
}
