/*
 * Builds a human-readable description of how frame metrics are captured and computed, with the
 * default values taken from a fresh RtssSessionCaptureOptions.
 */
using System;

namespace BRITEZA.PlatformControl.Performance
{
    public static class RTSSFrameLogic
    {
        public static string GetCurrentLogicInfo()
        {
            // Created only to read its defaults, so the text shows the default options rather than
            // the settings of any actual capture.
            var o = new RtssSessionCaptureOptions();
            // The 1024-entry and 120-frame figures are written into the text and don't follow the
            // options.
            return "Frame times are read from the RTSS frame-time ring buffer (1024 entries, microseconds) of the target process, " +
                   $"polled at the poll interval (default {o.PollInterval.TotalMilliseconds} ms); the first poll only sets the baseline, so only frames presented during the capture are counted (no back-fill). " +
                   $"Frame times outside the valid range (default {o.MinValidFrameTimeMs}..{o.MaxValidFrameTimeMs} ms) are dropped; at least 120 valid frames are required. " +
                   "Average FPS = 1000 / mean frame time (or RTSS frames / statistics window when frame times are not preferred); " +
                   "1% and 0.1% lows = 1000 / P99 and P99.9 frame time (linear interpolation); " +
                   $"stutters are frames over the 60/30/20 FPS thresholds (default {o.StutterMs60Fps}, {o.StutterMs30Fps} and {o.StutterMs20Fps} ms).";
        }
    }
}
