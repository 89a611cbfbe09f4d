// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DSettingsServices1, the 3D settings with AMD Fluid Motion Frames.
namespace AMD.ADLX;

public class IADLX3DSettingsServices1 : IADLX3DSettingsServices
{
    private readonly IADLX3DAMDFluidMotionFrames _afmf = new();

    public ADLX_RESULT GetAMDFluidMotionFrames(SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames pp3DAMDFluidMotionFrames) => ADLX.Write(SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames.getCPtr(pp3DAMDFluidMotionFrames), _afmf);
}
