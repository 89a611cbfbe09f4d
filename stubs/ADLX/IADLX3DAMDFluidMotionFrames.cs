// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DAMDFluidMotionFrames, AMD Fluid Motion Frames: supported, its state kept in memory.
namespace AMD.ADLX;

public class IADLX3DAMDFluidMotionFrames : IADLXInterface
{
    private bool _enabled;

    public ADLX_RESULT IsSupported(SWIGTYPE_p_bool supported) => ADLX.Write(supported, true);

    public ADLX_RESULT IsEnabled(SWIGTYPE_p_bool enabled) => ADLX.Write(enabled, _enabled);

    public ADLX_RESULT SetEnabled(bool enable)
    {
        _enabled = enable;
        return ADLX_RESULT.ADLX_OK;
    }
}
