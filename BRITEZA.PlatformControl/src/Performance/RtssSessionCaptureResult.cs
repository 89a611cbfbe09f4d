/*
 * Two immutable records of a finished capture: RtssSessionCaptureResult, built by
 * RTSSSessionCapture.ComputeResult and delivered through OnCompleted, and
 * RtssSessionCaptureExport, the copy that SaveResultAsJson writes with System.Text.Json. Members
 * marked required must be set in the object initializer, and every property is init-only.
 */
using System;
using System.Collections.Generic;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using RTSSSharedMemoryNET;

namespace BRITEZA.PlatformControl.Performance
{
        public sealed class RtssSessionCaptureResult
        {
            public required string TargetProcessName { get; init; }
            public required int TargetProcessId { get; init; }

            /// <summary>
            /// Equals EndUtc - StartUtc, where EndUtc is the last poll time rather than the planned
            /// end.
            /// </summary>
            public required TimeSpan Duration { get; init; }
            public required DateTime StartUtc { get; init; }
            public required DateTime EndUtc { get; init; }

            // 帧率（从“本次抓取窗口”的帧时间算出来的）
            public double AvgFps { get; init; }
            /// <summary>
            /// Computed as 1000 / P99FrameTimeMs before rounding, or 0 when that time is not
            /// positive.
            /// </summary>
            public double Fps1PercentLow { get; init; }
            public double Fps0_1PercentLow { get; init; }

            // 帧时间统计（ms）
            public double AvgFrameTimeMs { get; init; }
            /// <summary>
            /// Interpolated between neighbouring sorted samples and rounded to three decimals.
            /// </summary>
            public double P99FrameTimeMs { get; init; }     // = 1% low 对应时间
            public double P999FrameTimeMs { get; init; }   // = 0.1% low 对应时间

            // 帧数 + 卡顿帧
            public int TotalFramesCaptured { get; init; }

            /// <summary>
            /// Counted with strict greater-than against the option thresholds StutterMs60Fps,
            /// StutterMs30Fps and StutterMs20Fps, not against fixed constants.
            /// </summary>
            public int FramesOver16_67ms { get; init; }   // >16.66ms（60FPS下的卡顿帧）
            public int FramesOver33_33ms { get; init; }   // >33.33ms（30FPS下的卡顿帧）
            public int FramesOver50ms { get; init; }       // >50ms (20FPS)

            /// <summary>
            /// Share of TotalFramesCaptured as a percentage, rounded to two decimals.
            /// </summary>
            public double PctFramesOver16_67ms { get; init; }
            public double PctFramesOver33_33ms { get; init; }
            public double PctFramesOver50ms { get; init; }

            /// <summary>
            /// Filled from RTSSFrameLogic.GetCurrentLogicInfo each time an instance is created,
            /// unless the initializer sets it.
            /// </summary>
            public string Methodology { get; init; } = RTSSFrameLogic.GetCurrentLogicInfo();
            
            // 本次“焦点窗口”捕获到的帧时间（应用过滤后的）
            public IReadOnlyList<double>? FrameTimesMs { get; init; }
        }
        
        public sealed class RtssSessionCaptureExport
        {
            public required string TargetProcessName { get; init; }
            public required int TargetProcessId { get; init; }

            public required TimeSpan Duration { get; init; }
            public required DateTime StartUtc { get; init; }
            public required DateTime EndUtc { get; init; }

            public double AvgFps { get; init; }
            public double Fps1PercentLow { get; init; }
            public double Fps0_1PercentLow { get; init; }

            public double AvgFrameTimeMs { get; init; }
            public double P99FrameTimeMs { get; init; }
            public double P999FrameTimeMs { get; init; }

            public int TotalFramesCaptured { get; init; }

            public int FramesOver16_67ms { get; init; }
            public int FramesOver33_33ms { get; init; }
            public int FramesOver50ms { get; init; }

            public double PctFramesOver16_67ms { get; init; }
            public double PctFramesOver33_33ms { get; init; }
            public double PctFramesOver50ms { get; init; }
        
            public double StabilityScore { get; init; }

            /// <summary>
            /// Empty unless copied from the result's Methodology.
            /// </summary>
            public string Methodology { get; init; } = "";

            /// <summary>
            /// Non-null only when SaveResultAsJson is asked for raw times and the result carries
            /// them.
            /// </summary>
            public IReadOnlyList<double>? FrameTimesMs { get; init; }
        }
}
