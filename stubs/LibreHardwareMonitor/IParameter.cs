// Stands in for LibreHardwareMonitorLib: a sensor parameter (none are read here).
namespace LibreHardwareMonitor.Hardware;

public interface IParameter
{
}
