// Stand-in for AMD's ADLX SWIG C# binding: pointer to an IADLX3DSettingsServices pointer.
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_adlx__IADLX3DSettingsServices {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLX3DSettingsServices(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLX3DSettingsServices obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
