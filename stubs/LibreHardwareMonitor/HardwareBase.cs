// Stands in for LibreHardwareMonitorLib: hardware whose sensors are read from /proc and /sys on Update.
namespace LibreHardwareMonitor.Hardware;

internal abstract class HardwareBase(string name, HardwareType hardwareType) : IHardware
{
    private readonly List<(Sensor Sensor, Func<float?> Read)> _reads = new();

    public string Name { get; } = name;
    public HardwareType HardwareType { get; } = hardwareType;
    public ISensor[] Sensors { get; private set; } = [];
    /// <summary>
    /// Always empty in this stub, while LibreHardwareMonitor's motherboard lists its Super I/O
    /// chips here.
    /// </summary>
    public IHardware[] SubHardware { get; } = [];

    protected void Add(string name, SensorType type, Func<float?> read)
    {
        var sensor = new Sensor(name, type);
        _reads.Add((sensor, read));
        Sensors = [.. Sensors, sensor];
    }

    public virtual void Update()
    {
        foreach (var (sensor, read) in _reads)
            sensor.Value = read();
    }

    public void Accept(IVisitor visitor) => visitor.VisitHardware(this);
}
