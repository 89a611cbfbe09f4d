// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DSettingsServices, the 3D settings: Radeon Super Resolution for the system, the others per GPU.
namespace AMD.ADLX;

public class IADLX3DSettingsServices : IADLXInterface
{
    private readonly IADLX3DRadeonSuperResolution _rsr = new();

    public ADLX_RESULT GetRadeonSuperResolution(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution pp3DRadeonSuperResolution) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution.getCPtr(pp3DRadeonSuperResolution), _rsr);

    public ADLX_RESULT GetAntiLag(IADLXGPU pGPU, SWIGTYPE_p_p_adlx__IADLX3DAntiLag pp3DAntiLag) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLX3DAntiLag.getCPtr(pp3DAntiLag), pGPU.AntiLag);

    public ADLX_RESULT GetBoost(IADLXGPU pGPU, SWIGTYPE_p_p_adlx__IADLX3DBoost pp3DBoost) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLX3DBoost.getCPtr(pp3DBoost), pGPU.Boost);

    public ADLX_RESULT GetImageSharpening(IADLXGPU pGPU, SWIGTYPE_p_p_adlx__IADLX3DImageSharpening pp3DImageSharpening) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLX3DImageSharpening.getCPtr(pp3DImageSharpening), pGPU.ImageSharpening);
}
