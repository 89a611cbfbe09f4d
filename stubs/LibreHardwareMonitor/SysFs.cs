// Stands in for LibreHardwareMonitorLib: reads the kernel's /proc and /sys files.
using System.Globalization;

namespace LibreHardwareMonitor.Hardware;

internal static class SysFs
{
    public static string? Read(string path)
    {
        try { return File.ReadAllText(path).Trim(); }
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
    }

    public static float? Number(string path, float divisor = 1)
        => float.TryParse(Read(path), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v / divisor : null;

    public static string[] Dirs(string path, string pattern)
        => Directory.Exists(path) ? Directory.GetDirectories(path, pattern).Order().ToArray() : [];
}
