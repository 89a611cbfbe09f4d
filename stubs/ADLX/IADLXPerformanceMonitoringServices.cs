// Stand-in for AMD's ADLX SWIG C# binding: IADLXPerformanceMonitoringServices, which hands out the current metrics of a GPU.
namespace AMD.ADLX;

public class IADLXPerformanceMonitoringServices : IADLXInterface
{
    public ADLX_RESULT GetCurrentGPUMetrics(IADLXGPU pGPU, SWIGTYPE_p_p_adlx__IADLXGPUMetrics ppMetrics) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLXGPUMetrics.getCPtr(ppMetrics), pGPU.Metrics);
}
