/*
 * Opens one LibreHardwareMonitor Computer and picks the first CPU, GPU and battery it exposes.
 * Hardware refreshes are throttled per device, so several readers can share one host. The battery
 * is always enabled, CPU and GPU follow the constructor flags, and Dispose closes the Computer.
 */
using LibreHardwareMonitor.Hardware;
using BRITEZA.PlatformControl.Logging;

namespace BRITEZA.PlatformControl.Metrics;

public sealed class LhmHost : IDisposable
{
    private readonly Computer _computer;
    private readonly bool _enableLogging;
    private readonly Dictionary<IHardware, DateTime> _lastUpdate = new();

    public IHardware? Cpu { get; }
    public IHardware? Gpu { get; }
    public IHardware? Battery { get; }
    public CpuMetricsReader? CpuMetricsReader { get; set; }

    public LhmHost(bool cpu, bool gpu, bool isAmdGpu, bool enableLogging)
    {
        _enableLogging = enableLogging;
        _computer = new Computer { IsCpuEnabled = cpu, IsGpuEnabled = gpu, IsBatteryEnabled = true };
        _computer.Open();

        Cpu = _computer.Hardware.FirstOrDefault(h => h.HardwareType == HardwareType.Cpu);
        // With isAmdGpu set, only GpuAmd hardware qualifies. Otherwise the first GpuAmd, GpuNvidia
        // or GpuIntel item in enumeration order is chosen.
        Gpu = _computer.Hardware.FirstOrDefault(h => isAmdGpu
            ? h.HardwareType == HardwareType.GpuAmd
            : h.HardwareType is HardwareType.GpuAmd or HardwareType.GpuNvidia or HardwareType.GpuIntel);
        Battery = _computer.Hardware.FirstOrDefault(h => h.HardwareType == HardwareType.Battery);
    }

    public void UpdateIfNeeded(IHardware hw, int ms = 0)
    {
        // The lock makes the check and the timestamp write a single step, so two callers can't
        // both refresh inside the same window.
        lock (_lastUpdate)
        {
            var now = DateTime.UtcNow;
            // With the default ms of 0, the skip only happens for a negative elapsed time, so in
            // practice the hardware is refreshed.
            if (_lastUpdate.TryGetValue(hw, out var last) && (now - last).TotalMilliseconds < ms)
                return;
            hw.Update();
            _lastUpdate[hw] = now;
        }
    }

    public void DumpSensorTree()
    {
        if (!_enableLogging) return;

        foreach (var hw in _computer.Hardware)
        {
            UpdateIfNeeded(hw);
            Dump(hw, "");
        }
    }

    private static void Dump(IHardware hw, string indent)
    {
        PlatformLog.Log($"[LHM] {indent}{hw.HardwareType}: {hw.Name}");
        foreach (var sensor in hw.Sensors)
            PlatformLog.Log($"[LHM] {indent}  {sensor.SensorType} {sensor.Name} = {sensor.Value}");
        foreach (var sub in hw.SubHardware)
            Dump(sub, indent + "  ");
    }

    public void Dispose() => _computer.Close();
}
