/*
 * Holds a native address as a HandleRef that only getCPtr reads; a null wrapper produces a zero
 * handle with no owner.
 */
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_adlx__IADLXPerformanceTuning {
    private HandleRef swigCPtr;

    /// <summary>
    /// Only cPtr is stored.
    /// </summary>
    internal SWIGTYPE_p_p_adlx__IADLXPerformanceTuning(IntPtr cPtr, bool futureUse) {
        swigCPtr = new HandleRef(this, cPtr);
    }

    protected SWIGTYPE_p_p_adlx__IADLXPerformanceTuning() {
        swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXPerformanceTuning obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
}
