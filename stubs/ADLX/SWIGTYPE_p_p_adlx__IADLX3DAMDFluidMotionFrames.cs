// Stand-in for AMD's ADLX SWIG C# binding: pointer to an IADLX3DAMDFluidMotionFrames pointer.
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
