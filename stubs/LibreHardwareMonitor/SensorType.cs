// Stands in for LibreHardwareMonitorLib: the kinds of sensor read here.
namespace LibreHardwareMonitor.Hardware;

public enum SensorType
{
    Voltage,
    Current,
    Power,
    Clock,
    Temperature,
    Load,
    SmallData,
    Energy
}
