// Stand-in for AMD's ADLX SWIG C# binding: IADLXGPUList, the GPUs of the system.
namespace AMD.ADLX;

public class IADLXGPUList : IADLXInterface
{
    private readonly List<IADLXGPU> _gpus;

    internal IADLXGPUList(List<IADLXGPU> gpus)
    {
        _gpus = gpus;
    }

    public ADLX_RESULT At(uint location, SWIGTYPE_p_p_adlx__IADLXGPU ppItem)
    {
        if (location >= _gpus.Count)
            return ADLX_RESULT.ADLX_INVALID_ARGS;
        return ADLX.Write(SWIGTYPE_p_p_adlx__IADLXGPU.getCPtr(ppItem), _gpus[(int)location]);
    }
}
