/*
 * Judges whether a TDP change improved frame rate. Every TickUpdate feeds an exponential moving
 * average of FPS, and OnTdpChanged records the time and the current average as a baseline, then
 * opens an evaluation window. TickUpdate returns None through Settling and the rest of
 * DecisionWindow. Once DecisionWindow has elapsed it returns a single verdict and goes idle until
 * OnTdpChanged is called again.
 */
using System;

namespace BRITEZA.PlatformControl.AutoPilot
{
    public class SimpleTdpEvaluator
    {
        private readonly EMASmoother _fpsEma;
        private bool _isSettling;

        // Parametri configurabili
        public double TargetFps { get; set; } = 60.0;
        public double ImproveThresholdFps { get; set; } = 1.0;
        public double HysteresisFps { get; set; } = 1.0;

        public TimeSpan DecisionWindow { get; set; } = TimeSpan.FromSeconds(8);
        public TimeSpan Settling { get; set; } = TimeSpan.FromSeconds(2);
        public TimeSpan Tick { get; } = TimeSpan.FromMilliseconds(500);

        private DateTime _tdpChangeTimestamp = DateTime.MinValue;
        private double _baselineFps = double.NaN;

        public enum DecisionResult
        {
            None,
            Success,
            Failure,
            Neutral
        }

        public SimpleTdpEvaluator(double emaAlpha = 0.1)
        {
            _fpsEma = new EMASmoother(emaAlpha);
        }

        public DecisionResult TickUpdate(double fpsInstant)
        {
            // The average is updated on every tick, even while idle, so the baseline captured by
            // OnTdpChanged reflects recent frames.
            double fpsEma = _fpsEma.Update(fpsInstant);

            if (!_isSettling)
                return DecisionResult.None; // Nessun cambiamento TDP in corso

            var elapsed = DateTime.UtcNow - _tdpChangeTimestamp;

            if (elapsed < Settling)
                return DecisionResult.None; // Ancora in attesa stabilizzazione

            if (elapsed >= DecisionWindow)
            {
                // Finestra decisionale completata, calcola esito
                _isSettling = false;

                // With target 60 and hysteresis 1, an average of 59.2 succeeds. With a baseline of
                // 45, an average of 46.5 succeeds through the 1.5 FPS gain, and with a baseline of
                // 50, an average of 48.7 fails. A NaN baseline makes both difference comparisons
                // false, which leaves only the target test.
                bool successThreshold = fpsEma >= TargetFps - HysteresisFps;
                bool successImprovement = (fpsEma - _baselineFps) >= ImproveThresholdFps;
                bool failureDeterioration = (fpsEma - _baselineFps) <= -ImproveThresholdFps;

                if (successThreshold || successImprovement)
                    return DecisionResult.Success;
                if (failureDeterioration)
                    return DecisionResult.Failure;

                return DecisionResult.Neutral;
            }

            // Ancora in finestra decisionale
            return DecisionResult.None;
        }

        /// <summary>
        /// Calling this again before a verdict restarts the window and replaces the baseline.
        /// </summary>
        public void OnTdpChanged()
        {
            _tdpChangeTimestamp = DateTime.UtcNow;
            // Baseline FPS è il media smoothed corrente (può essere NaN se non ha ancora valori)
            _baselineFps = _fpsEma.Value;
            _isSettling = true;
        }
    }
}
