/*
 * Turns one frame-timing capture into stability, performance and combined ratings from 0 to 100,
 * plus a letter band. Stability subtracts weighted penalties for frame-time spikes, slow-frame
 * percentages and a low 1% FPS. Performance maps average FPS between a floor and a device-class
 * ceiling. The combined rating scales performance by stability.
 */
using System;

namespace BRITEZA.PlatformControl.AutoPilot;

public static class AutoPilotScoring
{
    public enum DeviceClass
    {
        A,
        B
    }

    public sealed class Capture
    {
        public double AvgFps { get; set; }
        public double Fps1PercentLow { get; set; }
        public double AvgFrameTimeMs { get; set; }
        public double P99FrameTimeMs { get; set; }
        public double P999FrameTimeMs { get; set; }
        public double PctFramesOver33_33ms { get; set; }
        public double PctFramesOver50ms { get; set; }
    }

    public sealed class Scores
    {
        public double StabilityScore { get; set; }
        public double PerformanceScore { get; set; }
        public double AutoPilotRating { get; set; }
        public string AutoPilotRatingLetter { get; set; }
    }

    public static Scores Compute(Capture c, DeviceClass deviceClass, double fpsFloor = 30, double fpsCeilA = 45, double fpsCeilB = 60)
    {
        // Basic values
        double avgFps = Math.Max(0, c.AvgFps);
        double avgFt = Math.Max(0.0001, c.AvgFrameTimeMs);
        // Forcing avg ≤ P99 ≤ P99.9 keeps both spike ratios at 1 or more, so their penalties start
        // at zero.
        double p99ft = Math.Max(avgFt, c.P99FrameTimeMs);
        double p999ft = Math.Max(p99ft, c.P999FrameTimeMs);
        double pctOver33 = Clamp(c.PctFramesOver33_33ms, 0, 100);
        double pctOver50 = Clamp(c.PctFramesOver50ms, 0, 100);

        double wP99 = Clamp((p99ft / avgFt - 1.0) / 2.5, 0.0, 1.0);
        double wP999 = Math.Pow(Clamp((p999ft / avgFt - 1.0) / 15.0, 0.0, 1.0), 0.7);
        double wOver33 = Clamp(pctOver33 / 30.0, 0.0, 1.0);
        double wOver50 = Clamp(pctOver50 / 8.0, 0.0, 1.0);
        double spread = c.Fps1PercentLow / Math.Max(1.0, c.AvgFps);
        // Example: a 1% low of 40 at a 60 average gives a spread of 0.667, above 0.65, so there is
        // no penalty; a spread of 0.30 or less takes the full penalty.
        double wSpread = Clamp((0.65 - spread) / 0.35, 0.0, 1.0);

        // The five weights sum to 1.0, so all penalties at full reach exactly 0. Example: wP99 of
        // 0.4 alone gives 100 * (1 - 0.112) = 88.8.
        double rawStability = 100.0 * (1.0 - 0.28 * wP99 - 0.10 * wP999 - 0.18 * wOver33 - 0.16 * wOver50 - 0.28 * wSpread);
        rawStability = Clamp(rawStability, 0.0, 100.0);
        double stabilityScore = rawStability;

        double fpsCeil = deviceClass == DeviceClass.A ? fpsCeilA : fpsCeilB;
        if (fpsCeil <= fpsFloor) fpsCeil = fpsFloor + 1.0; // safety
        // The ceiling is lowered to ceil(110% of average FPS) but kept at least floor + 1.
        // Example: class B at 50 FPS gives min(55, 60) = 55, so (50 - 30) / 25 = 0.8, and 0.8^1.2
        // ≈ 0.765 gives 76.5.
        double fpsCeilEff = Math.Max(fpsFloor + 1.0, Math.Min(Math.Ceiling(avgFps * 1.10), fpsCeil));
        double rawPerformance = Math.Pow(Clamp((avgFps - fpsFloor) / (fpsCeilEff - fpsFloor), 0.0, 1.0), 1.2) * 100.0;
        
        double qw = rawStability / 100.0;
        // Stability only scales performance between 60% and 100%; e.g. 76.5 at stability 80 gives
        // 76.5 * 0.92 ≈ 70.
        double autoPilotRating = rawPerformance * (0.6 + 0.4 * qw);
        autoPilotRating = Clamp(autoPilotRating, 0.0, 100.0);

        stabilityScore = Math.Round(stabilityScore, 0);
        double performanceScore = Math.Round(rawPerformance, 0);
        autoPilotRating = Math.Round(autoPilotRating, 0);
        
        return new Scores
        {
            StabilityScore = stabilityScore,
            PerformanceScore = performanceScore,
            AutoPilotRating = autoPilotRating,
            AutoPilotRatingLetter = ScoreBandLetter(autoPilotRating)
        };
    }

    private static string ScoreBandLetter(double s)
    {
        // Thresholds are tested from the highest down, so the first one met picks the band;
        // anything below 60 gets the last.
        if (s >= 95) return ha.ir.bU();
        if (s >= 90) return ha.ir.EP();
        if (s >= 80) return ha.ir.Ep();
        if (s >= 70) return ha.ir.EQ();
        if (s >= 60) return ha.ir.Eq();
        return ha.ir.ER();
    }

    private static double Clamp(double x, double lo, double hi)
    {
        return x < lo ? lo : (x > hi ? hi : x);
    }
}
