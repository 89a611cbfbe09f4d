// Stand-in for AMD's ADLX SWIG C# binding: IADLXGPU, the simulated GPU with its per-GPU 3D settings (Anti-Lag, Boost, Image Sharpening) and its metrics.
namespace AMD.ADLX;

public class IADLXGPU : IADLXInterface
{
    internal IADLX3DAntiLag AntiLag { get; } = new();

    internal IADLX3DBoost Boost { get; } = new();

    internal IADLX3DImageSharpening ImageSharpening { get; } = new();

    // The simulated GPU runs no work: it reports an idle GPU.
    internal IADLXGPUMetrics Metrics { get; } = new(usage: 0, vram: 0, temperature: 0, clockSpeed: 0, power: 0);
}
