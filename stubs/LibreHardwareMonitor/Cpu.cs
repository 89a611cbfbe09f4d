// Stands in for LibreHardwareMonitorLib: the CPU, load from /proc/stat, clocks from cpufreq or /proc/cpuinfo, temperatures from thermal zones and hwmon.
using System.Globalization;

namespace LibreHardwareMonitor.Hardware;

internal sealed class Cpu : HardwareBase
{
    private Dictionary<string, (long Idle, long Total)> _last;
    private Dictionary<string, (long Idle, long Total)> _now;
    private float[] _cpuInfoMhz = [];

    public Cpu() : base(CpuInfo("model name").FirstOrDefault() ?? "CPU", HardwareType.Cpu)
    {
        _last = _now = ReadStat();
        Add("CPU Total", SensorType.Load, () => Load("cpu"));
        foreach (var key in _now.Keys.Where(k => k != "cpu").OrderBy(k => int.Parse(k[3..])))
            Add($"CPU Core #{int.Parse(key[3..]) + 1}", SensorType.Load, () => Load(key));

        var freqs = SysFs.Dirs("/sys/devices/system/cpu", "cpu*")
            .Select(d => (Index: int.TryParse(Path.GetFileName(d)[3..], out var n) ? n : -1, Path: Path.Combine(d, "cpufreq", "scaling_cur_freq")))
            .Where(f => f.Index >= 0 && File.Exists(f.Path))
            .OrderBy(f => f.Index)
            .ToArray();
        if (freqs.Length > 0)
        {
            foreach (var (index, path) in freqs)
                Add($"Core #{index + 1}", SensorType.Clock, () => SysFs.Number(path, 1000));
        }
        else
        {
            int cores = CpuInfo("cpu MHz").Count();
            for (int i = 0; i < cores; i++)
            {
                int core = i;
                Add($"Core #{core + 1}", SensorType.Clock, () => core < _cpuInfoMhz.Length ? _cpuInfoMhz[core] : null);
            }
        }

        foreach (var zone in SysFs.Dirs("/sys/class/thermal", "thermal_zone*"))
        {
            var type = SysFs.Read(Path.Combine(zone, "type")) ?? "";
            if (type == "x86_pkg_temp" || type.Contains("cpu", StringComparison.OrdinalIgnoreCase))
                Add(type == "x86_pkg_temp" ? "CPU Package" : type, SensorType.Temperature, () => SysFs.Number(Path.Combine(zone, "temp"), 1000));
        }

        foreach (var hwmon in SysFs.Dirs("/sys/class/hwmon", "hwmon*"))
        {
            var chip = SysFs.Read(Path.Combine(hwmon, "name"));
            if (chip is not ("k10temp" or "coretemp" or "zenpower")) continue;
            foreach (var input in Directory.GetFiles(hwmon, "temp*_input").Order())
            {
                var label = SysFs.Read(input.Replace("_input", "_label")) ?? Path.GetFileName(input);
                bool package = label is "Tctl" or "Tdie" || label.StartsWith("Package", StringComparison.Ordinal);
                Add(package ? "CPU Package" : $"{chip} {label}", SensorType.Temperature, () => SysFs.Number(input, 1000));
            }
        }
    }

    public override void Update()
    {
        _now = ReadStat();
        _cpuInfoMhz = CpuInfo("cpu MHz").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        base.Update();
        _last = _now;
    }

    private float? Load(string key)
    {
        if (!_now.TryGetValue(key, out var now) || !_last.TryGetValue(key, out var last)) return null;
        long total = now.Total - last.Total;
        if (total <= 0) return null;
        return 100f * (1f - (float)(now.Idle - last.Idle) / total);
    }

    // cpu user nice system idle iowait irq softirq steal: idle time is idle + iowait.
    private static Dictionary<string, (long Idle, long Total)> ReadStat()
    {
        var result = new Dictionary<string, (long, long)>();
        foreach (var line in (SysFs.Read("/proc/stat") ?? "").Split('\n').Where(l => l.StartsWith("cpu", StringComparison.Ordinal)))
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var times = parts.Skip(1).Take(8).Select(long.Parse).ToArray();
            result[parts[0]] = (times[3] + times[4], times.Sum());
        }
        return result;
    }

    private static IEnumerable<string> CpuInfo(string field)
        => (SysFs.Read("/proc/cpuinfo") ?? "").Split('\n')
            .Select(l => l.Split(':', 2))
            .Where(p => p.Length == 2 && p[0].Trim() == field)
            .Select(p => p[1].Trim());
}
