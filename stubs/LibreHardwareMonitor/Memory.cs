// Stands in for LibreHardwareMonitorLib: the memory load from /proc/meminfo.
namespace LibreHardwareMonitor.Hardware;

internal sealed class Memory : HardwareBase
{
    public Memory() : base("Memory", HardwareType.Memory)
    {
        Add("Memory", SensorType.Load, () =>
        {
            var info = (SysFs.Read("/proc/meminfo") ?? "").Split('\n')
                .Select(l => l.Split(':', 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => long.TryParse(p[1].Replace("kB", "").Trim(), out var v) ? v : 0);
            return info.TryGetValue("MemTotal", out var total) && total > 0 && info.TryGetValue("MemAvailable", out var available)
                ? 100f * (1f - (float)available / total)
                : null;
        });
    }
}
