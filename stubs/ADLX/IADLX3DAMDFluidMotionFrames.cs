// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DAMDFluidMotionFrames, AMD Fluid Motion Frames.
namespace AMD.ADLX;

public class IADLX3DAMDFluidMotionFrames : IADLX3DSwitchable
{
}
