// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DRadeonSuperResolution, Radeon Super Resolution.
namespace AMD.ADLX;

public class IADLX3DRadeonSuperResolution : IADLX3DSharpenable
{
}
