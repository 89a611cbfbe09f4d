/*
 * Holds one snapshot of all metrics with init-only properties, so MetricsManager builds each
 * update as a modified copy and a held instance never changes.
 */
using System;

namespace BRITEZA.PlatformControl.Metrics;

public record SystemMetrics
{
    // ── Raw sensor data ─────────────────────────────────────────────────────────
    public DateTime Timestamp { get; init; }
    /// <summary>
    /// Fps and Frametime are 0 when no frame data source is hooked.
    /// </summary>
    public float Fps { get; init; }
    public float Frametime { get; init; }

    public float GpuUsage { get; init; }
    public float GpuTemperature { get; init; }
    public float GpuClock { get; init; }
    public float GpuWatts { get; init; }

    public float CpuUsage { get; init; }
    public float CpuTemperature { get; init; }
    public float CpuClock { get; init; }
    public float CpuWatts { get; init; }

    public float Tdp { get; init; }
    public string Resolution { get; init; } = string.Empty;

    public int RefreshRate { get; init; }
    public bool Afmf { get; init; }
    public bool Ris { get; init; }

    /// <summary>
    /// Whole megabytes, truncated from the GPU device's reading.
    /// </summary>
    public int VramUsedMB { get; init; }
    public int VramTotalMB { get; init; }


    public double AP_whSaved { get; init; }
    public double? AP_minutesGained { get; init; }
    public double? AP_LastFixedTdpW { get; init; }

    public double? AP_LastFixedPowerW { get; init; }

    public double? BatteryDischargeW { get; init; }
    public int? BatteryCapacity { get; init; }
    /// <summary>
    /// -1 when the battery level could not be read.
    /// </summary>
    public int BatteryRemainingPerc { get; init; }

    public bool PowerOnline { get; init; }
    /// <summary>
    /// Starting snapshot: Timestamp is set when the type is initialised, numbers are zero or null,
    /// and Resolution is empty, not null.
    /// </summary>
    public static SystemMetrics Empty { get; } = new()
    {
        Timestamp = DateTime.UtcNow
    };
}
