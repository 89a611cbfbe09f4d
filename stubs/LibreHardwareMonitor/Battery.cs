// Stands in for LibreHardwareMonitorLib: a battery found under /sys/class/power_supply, capacities in mWh, rate in W.
namespace LibreHardwareMonitor.Hardware;

internal sealed class Battery : HardwareBase
{
    private readonly string _dir;

    private Battery(string dir) : base(SysFs.Read(Path.Combine(dir, "model_name")) ?? Path.GetFileName(dir), HardwareType.Battery)
    {
        _dir = dir;
        AddIfExists("Remaining Capacity", SensorType.Energy, "energy_now", 1000, false);
        AddIfExists("Full Charged Capacity", SensorType.Energy, "energy_full", 1000, false);
        AddIfExists("Discharge Rate", SensorType.Power, "power_now", 1_000_000, true);
        AddIfExists("Discharge Current", SensorType.Current, "current_now", 1_000_000, true);
        AddIfExists("Voltage", SensorType.Voltage, "voltage_now", 1_000_000, false);
    }

    public static IEnumerable<IHardware> Find()
        => SysFs.Dirs("/sys/class/power_supply", "*")
            .Where(d => SysFs.Read(Path.Combine(d, "type")) == "Battery")
            .Select(d => new Battery(d));

    private void AddIfExists(string name, SensorType type, string file, float divisor, bool onlyDischarging)
    {
        var path = Path.Combine(_dir, file);
        if (File.Exists(path))
            Add(name, type, () => !onlyDischarging || SysFs.Read(Path.Combine(_dir, "status")) == "Discharging" ? SysFs.Number(path, divisor) : null);
    }
}
