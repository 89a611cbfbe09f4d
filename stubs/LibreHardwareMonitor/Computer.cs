// Stands in for LibreHardwareMonitorLib: the computer, opening the enabled kinds of hardware this machine has.
namespace LibreHardwareMonitor.Hardware;

public class Computer : IComputer
{
    private readonly List<IHardware> _hardware = new();

    /// <summary>
    /// Read only by Open, whereas LibreHardwareMonitor applies a change at once on an open
    /// computer.
    /// </summary>
    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsBatteryEnabled { get; set; }

    public IList<IHardware> Hardware => _hardware;

    public void Open()
    {
        _hardware.Clear();
        if (IsCpuEnabled) _hardware.Add(new Cpu());
        if (IsGpuEnabled) _hardware.AddRange(Gpu.Find());
        if (IsMemoryEnabled) _hardware.Add(new Memory());
        if (IsBatteryEnabled) _hardware.AddRange(Battery.Find());
    }

    public void Close() => _hardware.Clear();

    public void Accept(IVisitor visitor) => visitor.VisitComputer(this);

    public void Traverse(IVisitor visitor)
    {
        foreach (var hardware in _hardware)
            hardware.Accept(visitor);
    }
}
