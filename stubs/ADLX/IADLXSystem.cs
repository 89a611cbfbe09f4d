// Stand-in for AMD's ADLX SWIG C# binding: IADLXSystem, the simulated driver: one AMD GPU, its 3D settings and its performance monitoring.
namespace AMD.ADLX;

public class IADLXSystem : IADLXInterface
{
    private readonly IADLXGPUList _gpus = new([new IADLXGPU()]);
    private readonly IADLX3DSettingsServices1 _settings = new();
    private readonly IADLXPerformanceMonitoringServices _monitoring = new();

    public ADLX_RESULT GetGPUs(SWIGTYPE_p_p_adlx__IADLXGPUList ppGPUs) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLXGPUList.getCPtr(ppGPUs), _gpus);

    public ADLX_RESULT Get3DSettingsServices(SWIGTYPE_p_p_adlx__IADLX3DSettingsServices pp3DSettingsServices) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLX3DSettingsServices.getCPtr(pp3DSettingsServices), _settings);

    public ADLX_RESULT GetPerformanceMonitoringServices(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices ppPerformanceMonitoringServices) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices.getCPtr(ppPerformanceMonitoringServices), _monitoring);
}
