// Stand-in for AMD's ADLX SWIG C# binding: IADLX3DImageSharpening, Radeon Image Sharpening: supported, its state and sharpness kept in memory.
namespace AMD.ADLX;

public class IADLX3DImageSharpening : IADLXInterface
{
    private bool _enabled;
    private int _sharpness;

    public ADLX_RESULT IsSupported(SWIGTYPE_p_bool supported) => ADLX.Write(supported, true);

    public ADLX_RESULT IsEnabled(SWIGTYPE_p_bool enabled) => ADLX.Write(enabled, _enabled);

    public ADLX_RESULT SetEnabled(bool enable)
    {
        _enabled = enable;
        return ADLX_RESULT.ADLX_OK;
    }

    public ADLX_RESULT GetSharpness(SWIGTYPE_p_int currentSharpness) => ADLX.Write(currentSharpness, _sharpness);

    public ADLX_RESULT SetSharpness(int sharpness)
    {
        _sharpness = sharpness;
        return ADLX_RESULT.ADLX_OK;
    }
}
