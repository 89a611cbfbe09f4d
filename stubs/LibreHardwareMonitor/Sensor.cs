// Stands in for LibreHardwareMonitorLib: a sensor whose value its hardware sets on each update.
namespace LibreHardwareMonitor.Hardware;

internal sealed class Sensor(string name, SensorType sensorType) : ISensor
{
    public string Name { get; } = name;
    public SensorType SensorType { get; } = sensorType;
    public float? Value { get; set; }
}
