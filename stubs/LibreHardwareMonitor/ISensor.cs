// Stands in for LibreHardwareMonitorLib: one sensor reading (null while it has none).
namespace LibreHardwareMonitor.Hardware;

public interface ISensor
{
    string Name { get; }
    SensorType SensorType { get; }
    float? Value { get; }
}
