// Stand-in for AMD's ADLX SWIG C# binding: IADLXGPUMetrics, the figures a GPU reports.
namespace AMD.ADLX;

public class IADLXGPUMetrics : IADLXInterface
{
    private readonly double _usage;
    private readonly int _vram;
    private readonly double _temperature;
    private readonly int _clockSpeed;
    private readonly double _power;

    /// <summary>
    /// The figures are set once here and never measured, whereas ADLX takes them from the GPU.
    /// </summary>
    internal IADLXGPUMetrics(double usage, int vram, double temperature, int clockSpeed, double power)
    {
        _usage = usage;
        _vram = vram;
        _temperature = temperature;
        _clockSpeed = clockSpeed;
        _power = power;
    }

    public ADLX_RESULT GPUUsage(SWIGTYPE_p_double data) => ADLX.Write(data, _usage);

    public ADLX_RESULT GPUVRAM(SWIGTYPE_p_int data) => ADLX.Write(data, _vram);

    public ADLX_RESULT GPUTemperature(SWIGTYPE_p_double data) => ADLX.Write(data, _temperature);

    public ADLX_RESULT GPUClockSpeed(SWIGTYPE_p_int data) => ADLX.Write(data, _clockSpeed);

    public ADLX_RESULT GPUPower(SWIGTYPE_p_double data) => ADLX.Write(data, _power);
}
