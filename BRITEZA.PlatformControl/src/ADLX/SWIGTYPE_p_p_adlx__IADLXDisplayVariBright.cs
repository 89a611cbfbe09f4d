/*
 * Keeps an unmanaged address paired with this wrapper in a HandleRef; both static methods return
 * that pair, or a zero handle with no owner when passed null.
 */
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_adlx__IADLXDisplayVariBright {
    /// <summary>
    /// Assigned only in the constructors and never changed afterwards.
    /// </summary>
    private HandleRef swigCPtr;

    internal SWIGTYPE_p_p_adlx__IADLXDisplayVariBright(IntPtr cPtr, bool futureUse) {
        swigCPtr = new HandleRef(this, cPtr);
    }

    protected SWIGTYPE_p_p_adlx__IADLXDisplayVariBright() {
        swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXDisplayVariBright obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }

    internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLXDisplayVariBright obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
}
