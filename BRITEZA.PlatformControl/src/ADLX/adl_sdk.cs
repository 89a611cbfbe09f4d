/*
 * Wraps raw native addresses in small opaque classes, one class per pointed-to type, so managed
 * code can pass them to native calls with type checking but no way to read the data behind them.
 * Every class has the same shape. A private HandleRef holds the address, an internal constructor
 * fills it from an IntPtr, and a protected constructor leaves it at zero. Two static helpers hand
 * the HandleRef back for marshalling. No class here frees the native memory or has a finalizer or
 * Dispose, so the lifetime of each address is governed elsewhere.
 */
using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_adlx__IADLXInterface {
  /// <summary>
  /// Pairs the native address with its wrapper object. When a HandleRef is passed to a
  /// platform-invoke call, the marshaler keeps the wrapper reachable until the call returns, so the
  /// garbage collector cannot collect it mid-call.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Stores cPtr as given, with no check. Passing IntPtr.Zero gives a wrapper whose getCPtr returns
  /// a zero handle, just as a null wrapper would.
  /// </summary>
  internal SWIGTYPE_p_p_adlx__IADLXInterface(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Gives derived classes an empty handle with no wrapper object attached. Since swigCPtr is
  /// private, a subclass built this way cannot later set an address through this class.
  /// </summary>
  protected SWIGTYPE_p_p_adlx__IADLXInterface() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Null-safe accessor that lets callers pass an absent argument straight to a native call as a
  /// null pointer instead of throwing. For example, getCPtr(null) yields a HandleRef whose Handle
  /// is IntPtr.Zero and whose Wrapper is null.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXInterface obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  /// <summary>
  /// Returns exactly what getCPtr returns and leaves obj unchanged. The wrapper keeps its handle
  /// afterwards and nothing is freed, so obj can still be used after this call.
  /// </summary>
  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLXInterface obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same layout as the class above, for a different native type. The static helpers accept only
/// their own class, so a handle of one kind cannot be passed where another kind is expected without
/// an explicit conversion.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern: an internal constructor sets the address, the protected one gives zero, and both
/// static helpers map null to a zero handle.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLXSystemMetrics {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLXSystemMetrics(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLXSystemMetrics() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXSystemMetrics obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLXSystemMetrics obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern, kept as a distinct type so that methods taking this class reject wrappers of the
/// neighbouring classes at compile time.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLXSystemMetricsList {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLXSystemMetricsList(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLXSystemMetricsList() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXSystemMetricsList obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLXSystemMetricsList obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern; the wrapper carries only the address and knows nothing about the size or layout of
/// what it points to.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLXSystemMetricsSupport {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLXSystemMetricsSupport(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLXSystemMetricsSupport() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLXSystemMetricsSupport obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLXSystemMetricsSupport obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Holds the address only; reading any characters behind it needs separate marshalling, because
/// this class exposes no member that dereferences it.
/// </summary>
public class SWIGTYPE_p_p_char {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_char(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_char() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_char obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_char obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern as the other wrappers; two instances built from the same IntPtr are separate
/// objects that share one address.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLX3DAntiLag {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLX3DAntiLag(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLX3DAntiLag() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLX3DAntiLag obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLX3DAntiLag obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern; copying the wrapper reference shares the same HandleRef, and nothing tracks how
/// many wrappers point at one address.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLX3DBoost {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLX3DBoost(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLX3DBoost() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLX3DBoost obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLX3DBoost obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern, with a null wrapper still marshalled as IntPtr.Zero through either static helper.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLX3DImageSharpening {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLX3DImageSharpening(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLX3DImageSharpening() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLX3DImageSharpening obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLX3DImageSharpening obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern; the address can only be obtained internally, through getCPtr or swigRelease.
/// </summary>
public class SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern, holding an untyped address with no size information.
/// </summary>
public class SWIGTYPE_p_p_void {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_p_void(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_void() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_p_void obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_p_void obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Holds an address, not a value: no member reads or writes the number stored there.
/// </summary>
public class SWIGTYPE_p_size_t {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_size_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_size_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_size_t obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_size_t obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same as the class above: an address of a number, with no member to read or write that number.
/// </summary>
public class SWIGTYPE_p_unsigned_int {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_unsigned_int(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_unsigned_int() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_unsigned_int obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_unsigned_int obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern for an untyped address; a zero handle here is what both helpers return for a null
/// wrapper.
/// </summary>
public class SWIGTYPE_p_void {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_void(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_void() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_void obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_void obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
/// <summary>
/// Same pattern as the other wrappers: the stored address is passed through unchanged, and a null
/// wrapper maps to a zero handle.
/// </summary>
public class SWIGTYPE_p_wchar_t {
  private HandleRef swigCPtr;
  internal SWIGTYPE_p_wchar_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_wchar_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_wchar_t obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }

  internal static HandleRef swigRelease(SWIGTYPE_p_wchar_t obj) { return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr; }
}
