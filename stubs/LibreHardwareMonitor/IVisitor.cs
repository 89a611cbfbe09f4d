// Stands in for LibreHardwareMonitorLib: a visitor of the computer's hardware tree.
namespace LibreHardwareMonitor.Hardware;

public interface IVisitor
{
    void VisitComputer(IComputer computer);
    void VisitHardware(IHardware hardware);
    void VisitSensor(ISensor sensor);
    void VisitParameter(IParameter parameter);
}
