/*
 * Reads GPU metrics from LibreHardwareMonitor through a shared LhmHost. Sensors are picked once,
 * in the constructor. Two readers refresh the same hardware at different maximum rates, and each
 * returns zeros when the GPU or a sensor is missing.
 */
using LibreHardwareMonitor.Hardware;
using BRITEZA.PlatformControl.Engine;

namespace BRITEZA.PlatformControl.Metrics;

public sealed class GpuMetricsReader
{
    private readonly LhmHost _host;
    private readonly IHardware? _gpu;
    private readonly ISensor? _load, _clock, _temp, _vramUsed, _vramTotal;

    public GpuMetricsReader(LhmHost host)
    {
        _host = host;
        _gpu = host.Gpu;
        if (_gpu is null) return;

        var s = _gpu.Sensors;
        // Prefers the load sensor named GPU Core, and falls back to the first load sensor of any
        // name.
        _load = s.FirstOrDefault(x => x.SensorType == SensorType.Load && x.Name == ROGConstants.SENSOR_GPU_LOAD_NAME)
                ?? s.FirstOrDefault(x => x.SensorType == SensorType.Load);
        _clock = s.FirstOrDefault(x => x.SensorType == SensorType.Clock);
        _temp = s.FirstOrDefault(x => x.SensorType == SensorType.Temperature);
        _vramUsed = s.FirstOrDefault(x => x.SensorType == SensorType.SmallData && x.Name.Contains("Used", StringComparison.OrdinalIgnoreCase));
        _vramTotal = s.FirstOrDefault(x => x.SensorType == SensorType.SmallData && x.Name.Contains("Total", StringComparison.OrdinalIgnoreCase));
    }

    public (float Load, float Clock) UpdateFast()
    {
        if (_gpu is null) return (0, 0);

        _host.UpdateIfNeeded(_gpu, 500);
        return (_load?.Value ?? 0, _clock?.Value ?? 0);
    }

    public (float tempC, int vramUsed, int vramTotal) UpdateSlow()
    {
        if (_gpu is null) return (0, 0, 0);

        // The host keeps a single timestamp per hardware item. For example, a fast update at 0 ms
        // means a slow call at 600 ms skips the refresh and reuses those values.
        _host.UpdateIfNeeded(_gpu, 1000);
        return (_temp?.Value ?? 0, (int)(_vramUsed?.Value ?? 0), (int)(_vramTotal?.Value ?? 0));
    }
}
