// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DAntiLag, Radeon Anti-Lag.
namespace AMD.ADLX;

public class IADLX3DAntiLag : IADLX3DSwitchable
{
}
