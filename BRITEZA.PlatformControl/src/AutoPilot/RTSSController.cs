using System;
using System.Linq;
using RTSSSharedMemoryNET;

namespace BRITEZA.PlatformControl.AutoPilot
{
    /// <summary>
    /// Process-wide singleton over the RTSS shared memory. Each member re-reads the app list, and
    /// nothing is cached.
    /// </summary>
    public sealed class RTSSController
    {
        public static RTSSController Instance { get; } = new RTSSController();

        private RTSSController()
        {
        }

        /// <summary>
        /// RTSS counts as hooked as soon as it lists at least one app.
        /// </summary>
        public bool IsHooked => RTSSHost.GetAppEntries().Length > 0;

        // target: a process id (int), a part of the process name (string), or null for the hooked app (the last one hooked)
        public AppEntry? GetAppEntry(object? target = null)
        {
            var entries = RTSSHost.GetAppEntries();
            return target switch
            {
                int pid => entries.FirstOrDefault(e => e.ProcessId == pid),
                string name => entries.FirstOrDefault(e => e.Name.Contains(name, StringComparison.OrdinalIgnoreCase)),
                _ => entries.LastOrDefault()
            };
        }

        // instantaneous: from the last frame; otherwise averaged over RTSS's statistics window
        public double GetFramerate(bool instantaneous)
        {
            var frametime = GetFrametime(instantaneous);
            // A frametime of 0 (no app or no frames) returns 0 instead of dividing. A 16.67 ms
            // frametime gives 60.
            return frametime > 0 ? 1000.0 / frametime : 0;
        }

        public double GetFrametime(bool instantaneous)
        {
            var app = GetAppEntry();
            if (app == null || app.StatFrames == 0) return 0;
            if (instantaneous)
            {
                // Reads the slot just before StatFrameTimeBufPos. Adding Length first keeps the
                // index non-negative: with length 1024 and position 0, it reads slot 1023.
                var last = (app.StatFrameTimeBufPos + app.StatFrameTimeBuf.Length - 1) % app.StatFrameTimeBuf.Length;
                return app.StatFrameTimeBuf[last] / 1000.0;
            }
            // The span of the statistics window divided by its frame count, so 1000 ms over 60
            // frames gives 16.67 ms.
            return (app.StatTimeEnd - app.StatTimeStart).TotalMilliseconds / app.StatFrames;
        }

        public void SetFramerateLimit(int limit)
        {
            RTSSHost.FramerateLimit = limit;
        }
    }
}
