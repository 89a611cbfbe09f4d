// Stands in for LibreHardwareMonitorLib: a GPU found under /sys/class/drm, with the load, clock, temperature and VRAM its driver reports.
namespace LibreHardwareMonitor.Hardware;

internal sealed class Gpu : HardwareBase
{
    /// <summary>
    /// The name is only the vendor and card folder, such as "AMD GPU (card0)", whereas
    /// LibreHardwareMonitor uses the adapter's model name.
    /// </summary>
    private Gpu(string card, string vendor, HardwareType type) : base($"{vendor} GPU ({Path.GetFileName(card)})", type)
    {
        var device = Path.Combine(card, "device");
        AddIfExists("GPU Core", SensorType.Load, Path.Combine(device, "gpu_busy_percent"), 1);
        if (File.Exists(Path.Combine(device, "pp_dpm_sclk")))
            Add("GPU Core", SensorType.Clock, () => ActiveClock(Path.Combine(device, "pp_dpm_sclk")));
        else
            AddIfExists("GPU Core", SensorType.Clock, Path.Combine(card, "gt_act_freq_mhz"), 1);
        var temp = SysFs.Dirs(Path.Combine(device, "hwmon"), "hwmon*").Select(h => Path.Combine(h, "temp1_input")).FirstOrDefault(File.Exists);
        if (temp != null)
            Add("GPU Core", SensorType.Temperature, () => SysFs.Number(temp, 1000));
        AddIfExists("GPU Memory Used", SensorType.SmallData, Path.Combine(device, "mem_info_vram_used"), 1024 * 1024);
        AddIfExists("GPU Memory Total", SensorType.SmallData, Path.Combine(device, "mem_info_vram_total"), 1024 * 1024);
    }

    public static IEnumerable<IHardware> Find()
    {
        foreach (var card in SysFs.Dirs("/sys/class/drm", "card*").Where(c => !Path.GetFileName(c).Contains('-')))
        {
            var vendor = SysFs.Read(Path.Combine(card, "device", "vendor"));
            if (vendor == "0x1002") yield return new Gpu(card, "AMD", HardwareType.GpuAmd);
            else if (vendor == "0x10de") yield return new Gpu(card, "NVIDIA", HardwareType.GpuNvidia);
            else if (vendor == "0x8086") yield return new Gpu(card, "Intel", HardwareType.GpuIntel);
        }
    }

    private void AddIfExists(string name, SensorType type, string path, float divisor)
    {
        if (File.Exists(path))
            Add(name, type, () => SysFs.Number(path, divisor));
    }

    // pp_dpm_sclk lists the clock levels ("1: 1200Mhz *"); the active one is marked with '*'.
    private static float? ActiveClock(string path)
    {
        var active = (SysFs.Read(path) ?? "").Split('\n').FirstOrDefault(l => l.TrimEnd().EndsWith('*'));
        var mhz = active?.Split(':', 2).ElementAtOrDefault(1)?.Trim().TrimEnd('*').Trim();
        return mhz != null && float.TryParse(mhz.Replace("Mhz", "", StringComparison.OrdinalIgnoreCase), System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : null;
    }
}
