namespace BRITEZA.PlatformControl.Hardware.Display
{
    /// <summary>
    /// Suggests displayable/visible and performant frames per second refresh rates for a given screen, to achieve game and video playback targeting and performance and playability optimisation.
    /// </summary>
    public static class FramerateAdvisor
    {
        /// <summary>
        /// Prepares list of visible and performant frames per second refresh rate, in order to achieve game and video playback optimisation for a given screen.
        /// </summary>
        /// <param name="refreshRate">Refresh rate (hz) of the focused physical screen, determining visible and performance optimised frames per second refresh rates.</param>
        /// <returns>Preferably reordered list of all visible and performance optimised frames per second refresh rates, determined by the physical refresh rate of the given target screen.</returns>
        public static List<int> RecommendTargetFramerates(int refreshRate)
        {
            // Wenn Bildschirm langsamer als 30 Hz → du willst eh nie höher stellen
            if (refreshRate < 30)
                return new List<int> { refreshRate };

            // Teiler finden (bis 6)
            var candidates = new List<int>();

            // Only exact divisors of at least 24 Hz are kept. For example, 120 Hz gives 120, 60,
            // 40, 30 and 24; 20 is excluded.
            for (int div = 1; div <= 6; div++)
            {
                int cand = refreshRate / div;

                // The modulo check drops fractional rates. For 100 Hz, 100/3 = 33 is skipped.
                if (cand >= 24 && refreshRate % div == 0)
                    candidates.Add(cand);
            }

            // Besonderheit: 240 → 40 gehört zur Familie der 10/20 Hz
            if (refreshRate % 20 == 0 && !candidates.Contains(40))
                candidates.Add(40);
            // The result is sorted from high to low and is never empty, because div = 1 always
            // yields the rate itself.
            return candidates.OrderByDescending(x => x).ToList(); // z. B. 120,60,30
        }

        /// <summary>
        /// Gets the most closest matching simulated game and video playback frames per second refresh to the fps value arrives as input parameter.
        /// </summary>
        /// <param name="refreshRate">Refresh rate (hz) of the focused physical screen, determining the visible and performance optimised frames per second refresh rates.</param>
        /// <param name="targetFps">Frames per second refresh rate value the user has set or is just selected for example in game settings.</param>
        /// <returns>Recommended frames per second refresh rate, based one the default or user target screen and the fps refresh value the user has selected.  The recommendation is based on visibility and performance.</returns>
        public static int ClosestMatch(int refreshRate, int targetFps)
        {
            var candidates = RecommendTargetFramerates(refreshRate);

            if (candidates.Contains(targetFps))
                return targetFps;

            // OrderBy is stable over the descending list, so ties go to the higher rate. For 120
            // Hz and a target of 50, both 60 and 40 are 10 away, and 60 is returned.
            return candidates
                .OrderBy(c => Math.Abs(c - targetFps))
                .FirstOrDefault();
        }
    }
}
