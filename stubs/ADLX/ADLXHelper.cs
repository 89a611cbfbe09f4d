// Stand-in for AMD's ADLX SWIG C# binding: ADLXHelper, which starts ADLX and hands out the system services of the simulated driver.
namespace AMD.ADLX;

public class ADLXHelper
{
    private static readonly IADLXSystem Driver = new();

    private IADLXSystem? _system;

    public ADLX_RESULT Initialize()
    {
        _system = Driver;
        return ADLX_RESULT.ADLX_OK;
    }

    public IADLXSystem? GetSystemServices() => _system;

    public ADLX_RESULT Terminate()
    {
        _system = null;
        return ADLX_RESULT.ADLX_OK;
    }
}
