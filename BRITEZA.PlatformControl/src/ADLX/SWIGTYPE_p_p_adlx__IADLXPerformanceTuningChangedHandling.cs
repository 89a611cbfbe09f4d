/*
 * Keeps an unmanaged pointer in a HandleRef set at construction; getCPtr, the only accessor,
 * returns it or a zero handle for null.
 */
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_adlx__IADLXPerformanceTuningChangedHandling {
    private HandleRef swigCPtr;

    /// <summary>
    /// futureUse is ignored.
    /// </summary>
    internal SWIGTYPE_p_p_adlx__IADLXPerformanceTuningChangedHandling(IntPtr cPtr, bool futureUse) {
        swigCPtr = new HandleRef(this, cPtr);
    }

    protected SWIGTYPE_p_p_adlx__IADLXPerformanceTuningChangedHandling() {
        swigCPtr = new HandleRef(null, IntPtr.Zero);
    }

    internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXPerformanceTuningChangedHandling obj) {
      return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
    }
}
