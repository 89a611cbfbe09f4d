// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DBoost, Radeon Boost.
namespace AMD.ADLX;

public class IADLX3DBoost : IADLX3DSwitchable
{
}
