// Stand-in for AMD's ADLX SWIG C# binding: what the 3D settings with a sharpness share: on/off and sharpness kept in memory.
namespace AMD.ADLX;

public class IADLX3DSharpenable : IADLX3DSwitchable
{
    private int _sharpness;

    public ADLX_RESULT GetSharpness(SWIGTYPE_p_int currentSharpness) => ADLX.Write(currentSharpness, _sharpness);

    public ADLX_RESULT SetSharpness(int sharpness)
    {
        _sharpness = sharpness;
        return ADLX_RESULT.ADLX_OK;
    }
}
