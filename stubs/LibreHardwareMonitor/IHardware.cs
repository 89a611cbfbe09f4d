// Stands in for LibreHardwareMonitorLib: one piece of hardware and its sensors.
namespace LibreHardwareMonitor.Hardware;

public interface IHardware
{
    string Name { get; }
    HardwareType HardwareType { get; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
    void Accept(IVisitor visitor);
}
