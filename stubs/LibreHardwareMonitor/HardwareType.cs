// Stands in for LibreHardwareMonitorLib: the kinds of hardware read here.
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType
{
    Cpu,
    GpuNvidia,
    GpuAmd,
    GpuIntel,
    Memory,
    Battery
}
