/*
 * Gathers CPU, GPU, battery, frame-rate and performance-setting readings into one immutable
 * SystemMetrics snapshot held in _current. The constructor builds an LhmHost, attaches the CPU,
 * GPU and battery readers to it, and records the battery capacity when one is found. Each Read
 * method samples one group of sources and publishes a copy of the snapshot with only those fields
 * and Timestamp replaced. It does this through Update, which swaps the reference atomically so
 * that callers on separate timers can run at the same time. Dispose clears the CPU and GPU readers
 * and disposes the host.
 */
using LibreHardwareMonitor.Hardware;
using System;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Devices;
using BRITEZA.PlatformControl.Hardware.GPU;
using BRITEZA.PlatformControl.Library;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Performance;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace BRITEZA.PlatformControl.Metrics;

public sealed class MetricsManager : IDisposable
{
    // ─── Single source of truth ───────────────────────────────────────────────
    public SystemMetrics _current = SystemMetrics.Empty;

    private string _logTag = PathHelper.GetSubExtratags();
    private string device = PathHelper.GetDevice();
    // ─── Sub-systems ──────────────────────────────────────────────────────────
    public Computer computer;
    public LhmHost _host;
    private CpuMetricsReader _cpu;
    private GpuMetricsReader _gpuReader;
    private BatterySource _batterySource;
    public int? BatteryCapacity;

    private readonly AutoPilotSavings
        _savings
            = new();

    public AutoPilotSavings
        _autoPilotSavings
        => _savings;

    private GpuDevice? _gpu;

    // ─── Ctor ─────────────────────────────────────────────────────────────────

    public MetricsManager()
    {
        // Overwrites the value set by the field initializer with the detected device.
        device = ZDDeviceManager.GetDetectedDevice();

        _host = new LhmHost(true, true, isAmdGpu: false, enableLogging: true);
        _host.DumpSensorTree();

        // The CPU reader is created first because the host keeps a reference back to it.
        _cpu = new CpuMetricsReader(_host);

        // wire LHM CPU reader → LhmHost
        _host.CpuMetricsReader = _cpu;

        _gpuReader = new GpuMetricsReader(_host);
        _batterySource = new BatterySource(_host);
        _gpu = GPUManager.GetCurrentGPU();
        // A non-null double capacity is truncated to int; otherwise BatteryCapacity stays null and
        // the snapshot keeps its default.
        BatteryCapacity = _batterySource.TryGetBatteryCap()
            is double cap ? (int)cap : null;
        PlatformLog.Log($"[{_logTag}] ⚡ Battery capacity has value: {BatteryCapacity.HasValue}");
        if (BatteryCapacity.HasValue)
        {
            PlatformLog.Log($"[{_logTag}] 🔋 Battery capacity detected: {BatteryCapacity.Value}");
            Update(m => m with { Timestamp = DateTime.UtcNow, BatteryCapacity = BatteryCapacity.Value });
        }

        PlatformLog.Log($"[{_logTag}] ✅ MetricsManager initialized (LHM + GPU + Battery)");
        if (_gpu == null)
            PlatformLog.Log($"[{_logTag}] ⚠ GPU Manager is null - GPU metrics will not read");
        if (_gpu != null)
            PlatformLog.Log($"[{_logTag}] ✅ GPU Manager initialized");
    }


    public void ReadFps()
    {
        float fps = -1f;
        float frametime = -1f;

        // When RTSS is not hooked, both values become 0 and not -1, so a zero in the snapshot
        // means no frame data.
        if (RTSSController.Instance.IsHooked)
        {
            fps = (float)RTSSController.Instance.GetFramerate(true);
            frametime = (float)RTSSController.Instance.GetFrametime(false);
        }
        else
        {
            fps = 0f;
            frametime = 0f;
        }

        Update(metrics => metrics with
        {
            Timestamp = DateTime.UtcNow,
            Fps = fps,
            Frametime = frametime
        });
    }


    // ─── CPU - FAST ───────────────────────────────────────────────────────────

    public void ReadCpuFast()
    {
        var fast = _cpu.UpdateFast();               // (load, clock)

        Update(m => m with
        {
            Timestamp = DateTime.UtcNow,
            CpuUsage = fast.Load,
            CpuClock = fast.Clock
        });
    }

    public void ReadCpuSlow()
    {
        var slow = _cpu.UpdateSlow();               // (tempC, watts)

        Update(m => m with
        {
            Timestamp = DateTime.UtcNow,
            CpuTemperature = slow.TempC,
            CpuWatts = slow.Watts
        });
    }

    // ─── GPU - FAST ───────────────────────────────────────────────────────────

    public void ReadGpuFast()
    {
        var fast = _gpuReader.UpdateFast();         // (load, clock)
        // An LHM load of exactly 0 is treated as missing and replaced by the GpuDevice's own
        // reading when a device is known.
        if (fast.Load == 0f && _gpu != null)
            fast.Load = _gpu.GetLoad();
        Update(m => m with
        {
            Timestamp = DateTime.UtcNow,
            GpuUsage = fast.Load,
            GpuClock = fast.Clock
        });
    }

    public void ReadGpuSlow()
    {
        if (_gpuReader == null)
        {
            PlatformLog.LogError($"[{_logTag}] ❌ GPU reader is null");
            return;
        }
        // With no device, detection is retried and this cycle is skipped; the next call reads the
        // sensors if detection succeeded.
        if (_gpu == null)
        {
            PlatformLog.LogError($"[{_logTag}] ❌ GPU is null");
            _gpu = GPUManager.GetCurrentGPU();
            return;
        }
        var slow = _gpuReader.UpdateSlow();         // (tempC, vramUsed, vramTotal)
        // Power and VRAM used come from the GpuDevice, and VRAM used replaces the LHM value, while
        // temperature and VRAM total stay from LHM.
        float watts = _gpu.GetPowerUsage();
        slow.vramUsed = (int)_gpu.GetVramUsage();
        Update(m => m with
        {
            Timestamp = DateTime.UtcNow,
            GpuTemperature = slow.tempC,
            VramUsedMB = slow.vramUsed,
            VramTotalMB = slow.vramTotal,
            GpuWatts = watts
        });
    }

    // ─── FAST LOOP - system sensors you can refresh frequently ────────────────
    public void ReadPerformanceFast()
    {
        // These values come from state that other components keep, not from sensors; Ris is always
        // written as false here.
        Update(prev => prev with
        {
            Timestamp = DateTime.UtcNow,
            Tdp = PerformanceManager.currentTDP,
            Resolution = ProfileRuntime.Global.CurrentResolution,
            RefreshRate = ProfileRuntime.Global.CurrentRefreshRate,
            Afmf = PerformanceManager.currentAFMF,
            Ris = false,
            PowerOnline = SystemInformation.PowerStatus.PowerLineStatus
                          == PowerLineStatus.Online
        });
    }

    public void ReadSavings()
    {
        // The discharge rate is sampled only while AutoPilot runs; otherwise the last value stays
        // in the snapshot.
        if (!AutoPilotManager.StartedAutoPilot)
        {
            return;
        }

        var dischargeW = _batterySource.TryGetDischargeRateW();
        Update(m => m with
        {
            Timestamp = DateTime.UtcNow,
            BatteryDischargeW = dischargeW
        });
    }

    public void ReadBattery()
    {
        // Skipped when the effective profile's PerformanceOverlay is the string "true", leaving
        // the previous percentage in place.
        if (ProfileRuntime.Effective.PerformanceOverlay == "true")
        {
            return;
        }

        int chargeRemainingPerc = GetBatteryChargeWMI(); // %
        Update(m => m with
        {
            Timestamp = DateTime.UtcNow,
            BatteryRemainingPerc = chargeRemainingPerc
        });
    }

    private int GetBatteryChargeWMI()
    {
        try
        {
            // Only batteries that report a positive voltage are counted.
            using var searcher = new ManagementObjectSearcher(
                "root\\WMI", "SELECT * FROM BatteryStatus WHERE Voltage > 0");
            using var fullSearcher = new ManagementObjectSearcher(
                "root\\WMI", "SELECT * FROM BatteryFullChargedCapacity");
            var objects = searcher.Get();
            // -1 is the sentinel for no battery or a failed read.
            if (objects.Count == 0) return -1;

            foreach (ManagementObject o in objects)
            {
                // Returns on the first status and full-capacity pair using integer arithmetic,
                // e.g. 29999 * 100 / 50000 = 59, truncated.
                foreach (ManagementObject full in fullSearcher.Get())
                    return (int)(Convert.ToInt64(o["RemainingCapacity"]) * 100 / Convert.ToInt64(full["FullChargedCapacity"]));
            }
        }
        catch (Exception ex)
        {
            // Any WMI or conversion exception is logged, and the method falls through to -1.
            PlatformLog.LogError($"[{_logTag}] ❌ Battery level could not be read: {ex.Message}");
        }

        return -1;
    }

    /// <summary>
    /// Optimistic loop: it applies change to the current snapshot and stores the result only if
    /// _current still holds that snapshot, and otherwise retries on the newer one. If ReadCpuFast
    /// and ReadGpuFast race, the loser reapplies its change, so neither update is lost. Because
    /// change can run more than once, it must not have side effects.
    /// </summary>
    private void Update(Func<SystemMetrics, SystemMetrics> change)
    {
        SystemMetrics initial, desired;
        do
        {
            initial = Volatile.Read(in _current);
            desired = change(initial);
        }
        while (!ReferenceEquals(Interlocked.CompareExchange(ref _current, desired, initial), initial));
    }

    /// <summary>
    /// The readers are nulled before the host is disposed, so later CPU reads fail and do not read
    /// from a disposed host.
    /// </summary>
    public void Dispose()
    {
        _cpu = null;
        _gpuReader = null;
        _host.Dispose();
    }
}
