/*
 * Estimates energy saved by running below a fixed power level. Each Update call adds a sample to a
 * rolling time window. Once 20 samples meet the FPS target, it compares the APU power at the
 * window's 90th-percentile TDP against a smoothed live APU power. The positive difference times
 * elapsed time accumulates in watt-hours, which GetMinutesGained converts into runtime using a
 * smoothed total discharge rate. Reset clears all state, so the next Update acts as a first call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRITEZA.PlatformControl.AutoPilot;

public class AutoPilotSavings
{
    /// <summary>
    /// Kept in arrival order, so trimming from the front removes the oldest entries.
    /// </summary>
    private readonly List<(DateTime timestamp, double tdpW, double apuPowerW, int fps)> _samples = new();
    private DateTime _lastUpdate = DateTime.MinValue;
    private double _whSaved = 0;
    
    private double _currentAmbientApuEmaW = 0.0;
    private bool _hasAmbientAnchor = false;
    private double _currentTotalDischargeEmaW = 0.0;

    public TimeSpan Window { get; set; } = TimeSpan.FromSeconds(120);
    public int FpsTarget { get; set; } = 60;
    public double SystemOffsetW { get; set; } = 6.0;
    public bool IsEstimated => true;
    public double? LastFixedTdpW { get; private set; } = null;
    public double? LastFixedPowerW { get; private set; } = null;

    /// <summary>
    /// Null until the second Update after construction or Reset seeds the smoothed values.
    /// </summary>
    public double? LastTotalDischargeW => _hasAmbientAnchor ? _currentTotalDischargeEmaW : null;

    public void Reset()
    {
        _samples.Clear();
        _whSaved = 0;
        _lastUpdate = DateTime.MinValue;
        _hasAmbientAnchor = false;
        _currentAmbientApuEmaW = 0;
        _currentTotalDischargeEmaW = 0;
        LastFixedTdpW = null;
        LastFixedPowerW = null;
    }

    public void Update(double tdpW, double apuPowerW, int fps, double? battDischargeW)
    {
        var now = DateTime.UtcNow;
        // The first call only records the time, so anchoring and sampling start on the second
        // call.
        if (_lastUpdate == DateTime.MinValue)
        {
            _lastUpdate = now;
            return; // Skip the first update so we don't count a massive delta
        }

        var deltaTime = (now - _lastUpdate).TotalSeconds;
        if (deltaTime <= 0)
        {
            _lastUpdate = now;
            return;
        }

        _lastUpdate = now;

        // Continuous live APU package estimation
        if (!_hasAmbientAnchor)
        {
            _hasAmbientAnchor = true;
            _currentAmbientApuEmaW = apuPowerW;
            // Without a battery reading, discharge is approximated as APU power plus
            // SystemOffsetW, e.g. 10 W + 6 W = 16 W.
            _currentTotalDischargeEmaW = battDischargeW ?? (apuPowerW + SystemOffsetW);
        }
        else
        {
            _currentAmbientApuEmaW = EmaUpdate(apuPowerW, _currentAmbientApuEmaW, 0.2);
            double currentDischargeW = battDischargeW ?? (_currentAmbientApuEmaW + SystemOffsetW);
            _currentTotalDischargeEmaW = EmaUpdate(currentDischargeW, _currentTotalDischargeEmaW, 0.2);
        }

        _samples.Add((now, tdpW, apuPowerW, fps));
        
        // Trim old samples based on window
        var cutoff = now - Window;
        while (_samples.Count > 0 && _samples[0].timestamp < cutoff)
        {
            _samples.RemoveAt(0);
        }

        // Filter valid samples where FPS is at least 1 FPS below target or higher
        var validSamples = _samples.Where(s => s.fps >= FpsTarget - 1).ToList();

        // With FpsTarget 60, samples at 59 fps or more count; with fewer than 20 the saved energy
        // and the Last* values stay unchanged.
        if (validSamples.Count < 20)
            return; // Not enough data

        // Calculate P90 TDP
        var tdps = validSamples.Select(s => s.tdpW).OrderBy(x => x).ToArray();
        // Example: 20 valid samples give index 0.9 * 19 = 17.1, truncated to 17, which is the 18th
        // smallest TDP.
        int p90Index = (int)Math.Clamp(0.9 * (tdps.Length - 1), 0, tdps.Length - 1);
        double fixedTdp = tdps[p90Index];

        // Find samples where TDP was close to fixedTdp (within 1W)
        var fixedPowerSamples = validSamples.Where(s => Math.Abs(s.tdpW - fixedTdp) <= 1.0).Select(s => s.apuPowerW).ToArray();
        
        double fixedPowerW;
        // If fewer than 8 samples sit within 1 W of the P90 TDP, the average over all valid
        // samples is used instead.
        if (fixedPowerSamples.Length >= 8)
        {
            fixedPowerW = fixedPowerSamples.Average();
        }
        else
        {
            fixedPowerW = validSamples.Average(s => s.apuPowerW);
        }

        double deltaPower = Math.Max(0, fixedPowerW - _currentAmbientApuEmaW);
        // Example: a fixed 15 W against a smoothed 10 W over 1 s adds 5 / 3600 Wh; negative
        // differences add nothing.
        _whSaved += deltaPower * deltaTime / 3600.0;

        LastFixedTdpW = fixedTdp;
        LastFixedPowerW = fixedPowerW;
    }

    public double GetWhSaved() => _whSaved;

    public double? GetMinutesGained()
    {
        if (!_hasAmbientAnchor)
            return null;

        double totalDischarge = _currentTotalDischargeEmaW;
        if (totalDischarge <= 0.5)
            return null;

        // Example: 2 Wh saved at a 12 W smoothed discharge gives 2 / 12 * 60 = 10 minutes.
        return (_whSaved / totalDischarge) * 60.0;
    }

    private static double EmaUpdate(double currValue, double prevValue, double alpha)
    {
        return alpha * currValue + (1 - alpha) * prevValue;
    }
}
