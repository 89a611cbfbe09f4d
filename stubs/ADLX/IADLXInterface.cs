// Stand-in for AMD's ADLX SWIG C# binding: base of the proxies; an object of the simulated driver, reached through its handle as a C pointer.
using System.Runtime.InteropServices;

namespace AMD.ADLX;

public class IADLXInterface
{
    internal readonly IntPtr swigCPtr;

    protected IADLXInterface()
    {
        swigCPtr = GCHandle.ToIntPtr(GCHandle.Alloc(this));
    }
}
