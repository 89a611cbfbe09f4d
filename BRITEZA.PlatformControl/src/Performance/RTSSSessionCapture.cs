/*
 * Measures frame-time statistics for one process that RTSS has hooked, over a fixed duration. A
 * start method resolves the target through RTSSController, records a snapshot of its app entry and
 * starts a thread-pool Timer. On each tick the code re-reads the entry and copies only the frame
 * times written to the 1024-slot ring since the previous tick into _captured. It also refreshes
 * the RTSS stat window and reports progress. When the planned end time passes, or Stop is called,
 * ComputeResult turns the buffer into averages, percentile lows and stutter counts for
 * OnCompleted, and failures go to OnError. State shared between the calling thread and the timer
 * callbacks is guarded by _gate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Logging;
using RTSSSharedMemoryNET;
using BRITEZA.PlatformControl.Managers;

namespace BRITEZA.PlatformControl.Performance
{
    // =========================
    // RTSS 会话级帧时间统计
    // =========================
    public sealed class RTSSSessionCapture : IDisposable
    {
        /// <summary>
        /// Raised on the timer thread after each poll with elapsed time divided by Duration,
        /// clamped to 0..1; handlers run while _gate is held.
        /// </summary>
        public event Action<double>? OnProgress;          // 0~1（扫描阶段）
        /// <summary>
        /// Raised when a capture finishes, either on the timer thread once Duration has passed or
        /// on the thread that calls Stop.
        /// </summary>
        public event Action<RtssSessionCaptureResult>? OnCompleted;
        /// <summary>
        /// Receives compute failures (including too few samples) and exceptions thrown during a
        /// poll.
        /// </summary>
        public event Action<string>? OnError;
        
        /// <summary>
        /// Reads _running without taking _gate, so the value can lag a concurrent Stop or
        /// completion.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return _running;
            }
        }

        private readonly RtssSessionCaptureOptions _options;
        /// <summary>
        /// Guards _running, the snapshot fields, _captured and _prevHeadIndex against the timer
        /// callbacks and the public start and stop calls.
        /// </summary>
        private readonly object _gate = new object();

        private Timer? _pollTimer;
        private bool _running;

        private DateTime _captureStartUtc;
        /// <summary>
        /// Planned end is _captureStartUtc + Duration; completion triggers on the first poll at or
        /// after it.
        /// </summary>
        private DateTime _captureEndUtc;   // 计划结束点
        /// <summary>
        /// Becomes the result's EndUtc, so the reported Duration runs to the last actual poll, not
        /// to the planned end.
        /// </summary>
        private DateTime _lastPollUtc;     // 最近一次轮询时刻

        /// <summary>
        /// Holds either a boxed int process id or a name substring, and is passed unchanged to
        /// GetAppEntry at start and on every poll.
        /// </summary>
        private object? _target;
        private AppEntry? _currentApp;
        /// <summary>
        /// Process id and name are frozen at start and never refreshed by polls, so the result
        /// reports the identity seen at start.
        /// </summary>
        private int _currentAppPid;
        private string _currentAppName = "";

        // RTSS 统计窗口（StatTimeStart/End + 总帧数）
        private DateTime _currentStatTimeStart;
        /// <summary>
        /// Overwritten on every poll; ComputeResult uses the last values for the stat-frame based
        /// average FPS.
        /// </summary>
        private DateTime _currentStatTimeEnd;
        private uint _currentStatFrames;

        // 本次捕获缓冲区
        private readonly List<double> _captured = new List<double>(60000);
        /// <summary>
        /// -1 means no baseline yet; the first poll only records the ring head, so earlier history
        /// is never counted.
        /// </summary>
        private int _prevHeadIndex = -1;

        /// <summary>
        /// Used only to build the "not hooked" log message.
        /// </summary>
        private string _overlayName = "RTSS";
        
        
        // =========================
        // 构造 / 目标配置
        // =========================
        public RTSSSessionCapture(RtssSessionCaptureOptions? options = null)
        {
            // A null argument falls back to default options, which are then validated like
            // supplied ones.
            _options = options ?? new RtssSessionCaptureOptions();

            // PollInterval becomes the timer period and Duration is the divisor for progress, so
            // zero or negative values are rejected up front.
            if (_options.PollInterval <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(options.PollInterval));
            if (_options.Duration <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(options.Duration));
        }

        public void StartForProcessId(int processId)
        {
            // Ids of zero or below are rejected before any state changes.
            if (processId <= 0) throw new ArgumentOutOfRangeException(nameof(processId));
            _target = processId;
            StartPolling();
        }

        public void StartForProcessName(string nameContains)
        {
            // How the substring is matched is decided by GetAppEntry, not here.
            if (string.IsNullOrWhiteSpace(nameContains)) throw new ArgumentException("nameContains is empty.", nameof(nameContains));
            _target = nameContains;
            StartPolling();
        }

        // =========================
        // 启停
        // =========================
        public void StartCapture()
        {
            // Reuses whatever target the last StartForProcessId or StartForProcessName call
            // stored.
            StartPolling();
        }
        public void Stop()
        {
            // Only the caller that flips _running from true to false continues, so Stop, timer
            // completion and StopWithError produce at most one outcome per capture.
            lock (_gate)
            {
                if (!_running) return;
                _running = false;
            }

            // The timer is disposed outside the lock; a tick that fires later sees _running false
            // at its first check and returns.
            _pollTimer?.Dispose();
            _pollTimer = null;
            _currentApp = null;

            try
            {
                // Computes from whatever was captured so far; with fewer than 120 samples
                // ComputeResult throws and the message goes to OnError instead of OnCompleted.
                var result = ComputeResult();
                OnCompleted?.Invoke(result);
            }
            catch (Exception ex)
            {
                OnError?.Invoke("Compute failed: " + ex.Message);
            }
        }

        public void Dispose()
        {
            // Releases only the timer and the app reference; it neither clears _running nor raises
            // any event.
            _pollTimer?.Dispose();
            _pollTimer = null;
            _currentApp = null;
        }

        // =========================
        // 轮询 / 追帧
        // =========================
        private void StartPolling()
        {
            lock (_gate)
            {
                // A second start while a capture is active throws instead of restarting.
                if (_running) throw new InvalidOperationException("Already running.");

                // When RTSS is not hooked, the call logs and returns with _running still false, so
                // no timer starts and no event fires.
                if (!RTSSController.Instance.IsHooked)
                {
                    PlatformLog.LogError("每次捕获平均帧时间之前需要确保"+ _overlayName + "已开启且已钩入目标进程"); 
                    return;
                }
                // A null entry means no RTSS process matched the target, which is reported by
                // throwing rather than through OnError.
                _currentApp = RTSSController.Instance.GetAppEntry(_target);
                if (_currentApp == null)
                {
                    throw new InvalidOperationException("No active RTSS process matched the requested target.");
                }

                // Ring index arithmetic elsewhere uses modulo 1024, so any other buffer length is
                // refused.
                if (_currentApp.StatFrameTimeBuf == null || _currentApp.StatFrameTimeBuf.Length != 1024)
                    throw new InvalidOperationException("Invalid frame time buffer.");

                // 冻结快照字段
                _currentAppPid = _currentApp.ProcessId;
                _currentAppName = _currentApp.Name;
                // Clearing the buffer and resetting the baseline keeps samples from a previous
                // capture out of this one.
                _captured.Clear();
                _prevHeadIndex = -1;
                _currentStatFrames = _currentApp.StatFrames;
                _currentStatTimeStart = _currentApp.StatTimeStart;
                _currentStatTimeEnd = _currentApp.StatTimeEnd;

                _captureStartUtc = DateTime.UtcNow;
                _captureEndUtc = _captureStartUtc + _options.Duration;
                _lastPollUtc = _captureStartUtc;
                _running = true;

                // The first tick fires immediately and only sets the ring baseline; later ticks
                // repeat every PollInterval on a thread-pool thread.
                _pollTimer = new Timer(OnPollTimer, null, dueTime: TimeSpan.Zero, period: _options.PollInterval);
            }
        }

        private void OnPollTimer(object? state)
        {
            OnPoll();
        }
        
        private void OnPoll()
        {
            try
            {
                AppEntry? app;
                lock (_gate)
                {
                    if (!_running) return;
                    // The entry is re-resolved each tick, and a null result is treated as the
                    // target process having exited.
                    app = _currentApp = RTSSController.Instance.GetAppEntry(_target);
                }

                if (app == null)
                {
                    StopWithError("RTSS process exited during session capture.");
                    return;
                }
                
                // Called outside the first lock because it takes _gate itself.
                AppendDeltaSamplesFromPmd(app);

                var completed = false;
                lock (_gate)
                {
                    _currentStatFrames = app.StatFrames;
                    _currentStatTimeStart = app.StatTimeStart;
                    _currentStatTimeEnd = app.StatTimeEnd;

                    _lastPollUtc = DateTime.UtcNow;

                    // For example, a Duration of 10 s and 2.5 s elapsed gives progress 0.25.
                    var total = (_lastPollUtc - _captureStartUtc).TotalMilliseconds;
                    var p = total / _options.Duration.TotalMilliseconds;
                    p = Math.Clamp(p, 0, 1);
                    OnProgress?.Invoke(p);

                    // _running is re-checked because Stop may have run between the two locked
                    // sections.
                    if (_running && _lastPollUtc >= _captureEndUtc)
                    {
                        _running = false;
                        _pollTimer?.Dispose();
                        _pollTimer = null;
                        _currentApp = null;
                        completed = true;
                    }
                }

                // The result is computed after leaving the lock; ComputeResult copies what it
                // needs under _gate itself.
                if (completed)
                {
                    RtssSessionCaptureResult result;
                    try
                    {
                        result = ComputeResult();
                    }
                    catch (Exception ex)
                    {
                        OnError?.Invoke("Compute failed: " + ex.Message);
                        return;
                    }
                    OnCompleted?.Invoke(result);
                }
            }
            catch (Exception ex)
            {
                // Any exception from reading RTSS or processing samples ends the capture through
                // StopWithError, without a result.
                StopWithError("Capture error: " + ex.Message);
            }
        }

        private void StopWithError(string msg)
        {
            // Raises OnError only if the capture was still running, so one failure yields one
            // message and none after completion or Stop.
            lock (_gate)
            {
                if (!_running) return;
                _running = false;
            }

            _pollTimer?.Dispose();
            _pollTimer = null;

            OnError?.Invoke(msg);
        }

        
        // 只捕获“本次抓取窗口内消耗帧”的帧时间（不回填2秒历史）
        private void AppendDeltaSamplesFromPmd(AppEntry app)
        {
            var buf = app.StatFrameTimeBuf;
            if (buf == null || buf.Length != 1024) throw new InvalidOperationException("Invalid frame time buffer.");

            // Converts RTSS's write position to a slot in the ring, e.g. position 2050 gives index
            // 2.
            var headIndex = (int)(app.StatFrameTimeBufPos % 1024);

            lock (_gate)
            {
                // 第一次拿到 head 时，只建立基线，不回填历史
                if (_prevHeadIndex < 0)
                {
                    // The first call only records where the ring head is, so frames written before
                    // the capture started are not back-filled.
                    _prevHeadIndex = headIndex;
                    return;
                }

                // An unchanged head means no new frames since the previous poll.
                if (_prevHeadIndex == headIndex) return;

                // Walks forward from the old head to the new one with wraparound, e.g. old 1020
                // and new 3 read slots 1020 to 1023 and then 0 to 2, seven samples.
                for (var idx = _prevHeadIndex; idx != headIndex; idx = (idx + 1) % 1024)
                {
                    // Raw ring values are divided by 1000 to give milliseconds.
                    var ms = buf[idx] / 1000.0;
                    
                    // Samples outside the configured valid range are dropped, so every later
                    // statistic, including TotalFramesCaptured, counts only accepted frames.
                    if (ms < _options.MinValidFrameTimeMs || ms > _options.MaxValidFrameTimeMs)
                        continue;

                    _captured.Add(ms);
                }

                // Moving the baseline to the new head makes each ring slot count once per pass.
                _prevHeadIndex = headIndex;
            }
        }

        // =========================
        // 会话窗口内统计
        // =========================
        private RtssSessionCaptureResult ComputeResult()
        {
            List<double> sorted;
            DateTime start, end;
            int pid;
            string name;

            DateTime tsStart;
            DateTime tsEnd;
            uint tsFrames;

            // Snapshot all shared fields at once so a late poll cannot change them halfway through
            // the calculation.
            lock (_gate)
            {
                // 拷贝本次捕获缓冲区（不做窗口过滤）
                sorted = new List<double>(_captured);

                // The end time is the last poll, not the planned end, so Stop before Duration
                // gives a shorter reported window.
                start = _captureStartUtc;
                end = _lastPollUtc;

                pid = _currentAppPid;
                name = _currentAppName;
                
                tsStart = _currentStatTimeStart;
                tsEnd = _currentStatTimeEnd;
                tsFrames = _currentStatFrames;
            }

            // Fewer than 120 accepted samples makes the call throw; both callers convert the
            // exception into OnError.
            if (sorted.Count < 120)
                throw new InvalidOperationException("Not enough valid samples in this capture (too short or invalid filtering).");

            // ---- 统计阈值计数 ----
            int framesOver16_67ms = sorted.Count(x => IsStutter60(x));
            // Counting happens before sorting; counts do not depend on order, but the percentiles
            // below do.
            int framesOver33_33ms = sorted.Count(x => IsStutter30(x));
            int framesOver50ms = sorted.Count(x => IsStutter20(x));

            // 现在再排序（百分位依赖有序）
            sorted.Sort();

            // 百分位方式帧率（诊断）
            var p99 = Percentile(sorted, 0.99);
            // Frame-time percentiles become "low" frame rates as 1000 / ms, e.g. a P99 of 25 ms
            // gives a 1% low of 40 FPS.
            var p999 = Percentile(sorted, 0.999); // 99.9%
            var fps1 = p99 > 0 ? 1000.0 / p99 : 0;
            var fps01 = p999 > 0 ? 1000.0 / p999 : 0;

            // Mean of the accepted frame times; its reciprocal times 1000 is one of the two
            // average-FPS candidates.
            var avgFrameTimeMs = sorted.Average();
            var avgFpsFromFrames = avgFrameTimeMs > 0 ? 1000.0 / avgFrameTimeMs : 0.0;
            
            // 用 StatTimeStart/End 的总帧数算平均 FPS
            var avgFpsFromStatFrames = CalcFpsFromFrameAndTime(tsStart, tsEnd, tsFrames);
            
            // 做选择
            var avgFps = _options.PreferAvgFpsFromFrameTimes ? avgFpsFromFrames : avgFpsFromStatFrames;

            // Used as the divisor for the percentages; it is at least 120 because of the earlier
            // check.
            var total = sorted.Count;

            // FrameTimesMs is always null here, and Methodology takes its default from the result
            // type.
            return new RtssSessionCaptureResult
            {
                TargetProcessId = pid,
                TargetProcessName = name,

                Duration = (end - start),
                StartUtc = start,
                EndUtc = end,

                AvgFps = Round2(avgFps),
                Fps1PercentLow = Round2(fps1),
                Fps0_1PercentLow = Round2(fps01),

                AvgFrameTimeMs = RoundMs(avgFrameTimeMs),
                P99FrameTimeMs = RoundMs(p99),
                P999FrameTimeMs = RoundMs(p999),

                TotalFramesCaptured = total,

                FramesOver16_67ms = framesOver16_67ms,
                FramesOver33_33ms = framesOver33_33ms,
                FramesOver50ms = framesOver50ms,

                PctFramesOver16_67ms = Round2(100.0 * framesOver16_67ms / total),
                PctFramesOver33_33ms = Round2(100.0 * framesOver33_33ms / total),
                PctFramesOver50ms = Round2(100.0 * framesOver50ms / total),

                FrameTimesMs = null
            };
        }
        
        /// <summary>
        /// Average FPS as frames divided by window seconds, e.g. 600 frames over 10 s gives 60;
        /// windows of 0.1 ms or less return 0.
        /// </summary>
        private static double CalcFpsFromFrameAndTime(
            DateTime start,
            DateTime end,
            uint frames)
        {
            var sec = (end - start).TotalSeconds;
            if (sec <= 0.0001) return 0;
            return frames / sec;
        }


        /// <summary>
        /// Linear interpolation between neighbouring ranks, e.g. 200 samples at 0.99 give x =
        /// 197.01, so the result is 99% of sorted[197] plus 1% of sorted[198]; an empty list
        /// returns 0.
        /// </summary>
        private static double Percentile(IReadOnlyList<double> sorted, double p01)
        {
            if (sorted.Count == 0) return 0;
            p01 = Math.Clamp(p01, 0.0, 1.0);

            var x = (sorted.Count - 1) * p01;
            var lo = (int)Math.Floor(x);
            var hi = (int)Math.Ceiling(x);
            if (lo == hi) return sorted[lo];
            var w = x - lo;
            return sorted[lo] * (1 - w) + sorted[hi] * w;
        }

        /// <summary>
        /// FPS and percentages keep two decimals and milliseconds keep three, with midpoints
        /// rounded away from zero.
        /// </summary>
        private static double Round2(double v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);
        private static double RoundMs(double v) => Math.Round(v, 3, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Thresholds come from options and the comparison is strict, so a frame exactly at a
        /// threshold is not counted as a stutter.
        /// </summary>
        private bool IsStutter60(double ms) => ms > _options.StutterMs60Fps;
        private bool IsStutter30(double ms) => ms > _options.StutterMs30Fps;
        private bool IsStutter20(double ms) => ms > _options.StutterMs20Fps;

        
        
        // =========================
        // 以JSON形式保存数据
        // =========================
        public static void SaveResultAsJson(RtssSessionCaptureResult result, bool includeRawFrameTimes = false)
        {
            try
            {
                // Copies the result field by field; raw frame times are included only when
                // requested.
                var export = new RtssSessionCaptureExport
                {
                    TargetProcessName = result.TargetProcessName,
                    TargetProcessId = result.TargetProcessId,

                    Duration = result.Duration,
                    StartUtc = result.StartUtc,
                    EndUtc = result.EndUtc,

                    AvgFps = result.AvgFps,
                    Fps1PercentLow = result.Fps1PercentLow,
                    Fps0_1PercentLow = result.Fps0_1PercentLow,

                    AvgFrameTimeMs = result.AvgFrameTimeMs,
                    P99FrameTimeMs = result.P99FrameTimeMs,
                    P999FrameTimeMs = result.P999FrameTimeMs,

                    TotalFramesCaptured = result.TotalFramesCaptured,

                    FramesOver16_67ms = result.FramesOver16_67ms,
                    FramesOver33_33ms = result.FramesOver33_33ms,
                    FramesOver50ms = result.FramesOver50ms,

                    PctFramesOver16_67ms = result.PctFramesOver16_67ms,
                    PctFramesOver33_33ms = result.PctFramesOver33_33ms,
                    PctFramesOver50ms = result.PctFramesOver50ms,

                    Methodology = result.Methodology,
                    
                    FrameTimesMs = includeRawFrameTimes ? result.FrameTimesMs : null
                };

                // Output goes to a fixed subfolder under the application's save path, which is
                // created on first use.
                var dir = Path.Combine(AppStatusManager.AppBaseSavePath, @"RTSS帧速捕获调试工具");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // File name is the UTC time of saving plus the target process name, so saves in
                // the same second for the same process overwrite each other.
                string path = Path.Combine(AppStatusManager.AppBaseSavePath,
                    @"RTSS帧速捕获调试工具", $"{DateTime.UtcNow:yyyyMMdd_HHmmss}_{result.TargetProcessName}.json");
                PlatformLog.Log($"jsonpath+{path}");
                var json = JsonSerializer.Serialize(export, new JsonSerializerOptions
                {
                    WriteIndented = true
                });

                File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                // Failures are logged with their stack trace and not rethrown, so callers cannot
                // tell whether the file was written.
                PlatformLog.LogError("保存JSON失败： " + e.Message +"  "+e.StackTrace);
            }

        }
        
    }
}
