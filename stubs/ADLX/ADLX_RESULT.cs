// Stand-in for AMD's ADLX SWIG C# binding: result codes of its calls.
namespace AMD.ADLX;

public enum ADLX_RESULT
{
    ADLX_OK = 0,
    ADLX_INVALID_ARGS = 4,
}
