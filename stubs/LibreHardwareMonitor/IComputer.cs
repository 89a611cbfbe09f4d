// Stands in for LibreHardwareMonitorLib: the computer a visitor traverses.
namespace LibreHardwareMonitor.Hardware;

public interface IComputer
{
    void Traverse(IVisitor visitor);
}
