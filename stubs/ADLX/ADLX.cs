// Stand-in for AMD's ADLX SWIG C# binding: the module class with its pointer helpers (memory of this process holding values and proxy handles).
using System.Runtime.InteropServices;

namespace AMD.ADLX;

public class ADLX
{
    public static SWIGTYPE_p_bool new_boolP() => new(Alloc(), false);
    public static bool boolP_value(SWIGTYPE_p_bool p) => Marshal.ReadByte(SWIGTYPE_p_bool.getCPtr(p).Handle) != 0;
    public static void delete_boolP(SWIGTYPE_p_bool p) => Marshal.FreeHGlobal(SWIGTYPE_p_bool.getCPtr(p).Handle);

    public static SWIGTYPE_p_int new_intP() => new(Alloc(), false);
    public static int intP_value(SWIGTYPE_p_int p) => Marshal.ReadInt32(SWIGTYPE_p_int.getCPtr(p).Handle);
    public static void delete_intP(SWIGTYPE_p_int p) => Marshal.FreeHGlobal(SWIGTYPE_p_int.getCPtr(p).Handle);

    public static SWIGTYPE_p_double new_doubleP() => new(Alloc(), false);
    public static double doubleP_value(SWIGTYPE_p_double p) => BitConverter.Int64BitsToDouble(Marshal.ReadInt64(SWIGTYPE_p_double.getCPtr(p).Handle));
    public static void delete_doubleP(SWIGTYPE_p_double p) => Marshal.FreeHGlobal(SWIGTYPE_p_double.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLXGPUList new_gpuListP_Ptr() => new(Alloc(), false);
    public static IADLXGPUList gpuListP_Ptr_value(SWIGTYPE_p_p_adlx__IADLXGPUList p) => Target<IADLXGPUList>(SWIGTYPE_p_p_adlx__IADLXGPUList.getCPtr(p));
    public static void delete_gpuListP_Ptr(SWIGTYPE_p_p_adlx__IADLXGPUList p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLXGPUList.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLXGPU new_gpuP_Ptr() => new(Alloc(), false);
    public static IADLXGPU gpuP_Ptr_value(SWIGTYPE_p_p_adlx__IADLXGPU p) => Target<IADLXGPU>(SWIGTYPE_p_p_adlx__IADLXGPU.getCPtr(p));
    public static void delete_gpuP_Ptr(SWIGTYPE_p_p_adlx__IADLXGPU p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLXGPU.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLX3DSettingsServices new_threeDSettingsSrvP_Ptr() => new(Alloc(), false);
    public static IADLX3DSettingsServices threeDSettingsSrvP_Ptr_value(SWIGTYPE_p_p_adlx__IADLX3DSettingsServices p) => Target<IADLX3DSettingsServices>(SWIGTYPE_p_p_adlx__IADLX3DSettingsServices.getCPtr(p));
    public static void delete_threeDSettingsSrvP_Ptr(SWIGTYPE_p_p_adlx__IADLX3DSettingsServices p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLX3DSettingsServices.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices new_perfMonitoringSrvP_Ptr() => new(Alloc(), false);
    public static IADLXPerformanceMonitoringServices perfMonitoringSrvP_Ptr_value(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices p) => Target<IADLXPerformanceMonitoringServices>(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices.getCPtr(p));
    public static void delete_perfMonitoringSrvP_Ptr(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLXPerformanceMonitoringServices.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLXGPUMetrics new_metricsP_Ptr() => new(Alloc(), false);
    public static IADLXGPUMetrics metricsP_Ptr_value(SWIGTYPE_p_p_adlx__IADLXGPUMetrics p) => Target<IADLXGPUMetrics>(SWIGTYPE_p_p_adlx__IADLXGPUMetrics.getCPtr(p));
    public static void delete_metricsP_Ptr(SWIGTYPE_p_p_adlx__IADLXGPUMetrics p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLXGPUMetrics.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution new_RSRP_Ptr() => new(Alloc(), false);
    public static IADLX3DRadeonSuperResolution RSRP_Ptr_value(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution p) => Target<IADLX3DRadeonSuperResolution>(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution.getCPtr(p));
    public static void delete_RSRP_Ptr(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLX3DRadeonSuperResolution.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames new_AFMFP_Ptr() => new(Alloc(), false);
    public static IADLX3DAMDFluidMotionFrames AFMFP_Ptr_value(SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames p) => Target<IADLX3DAMDFluidMotionFrames>(SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames.getCPtr(p));
    public static void delete_AFMFP_Ptr(SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLX3DAMDFluidMotionFrames.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLX3DAntiLag new_AntiLagP_Ptr() => new(Alloc(), false);
    public static IADLX3DAntiLag AntiLagP_Ptr_value(SWIGTYPE_p_p_adlx__IADLX3DAntiLag p) => Target<IADLX3DAntiLag>(SWIGTYPE_p_p_adlx__IADLX3DAntiLag.getCPtr(p));
    public static void delete_AntiLagP_Ptr(SWIGTYPE_p_p_adlx__IADLX3DAntiLag p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLX3DAntiLag.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLX3DBoost new_BoostP_Ptr() => new(Alloc(), false);
    public static IADLX3DBoost BoostP_Ptr_value(SWIGTYPE_p_p_adlx__IADLX3DBoost p) => Target<IADLX3DBoost>(SWIGTYPE_p_p_adlx__IADLX3DBoost.getCPtr(p));
    public static void delete_BoostP_Ptr(SWIGTYPE_p_p_adlx__IADLX3DBoost p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLX3DBoost.getCPtr(p).Handle);

    public static SWIGTYPE_p_p_adlx__IADLX3DImageSharpening new_SharpeningP_Ptr() => new(Alloc(), false);
    public static IADLX3DImageSharpening SharpeningP_Ptr_value(SWIGTYPE_p_p_adlx__IADLX3DImageSharpening p) => Target<IADLX3DImageSharpening>(SWIGTYPE_p_p_adlx__IADLX3DImageSharpening.getCPtr(p));
    public static void delete_SharpeningP_Ptr(SWIGTYPE_p_p_adlx__IADLX3DImageSharpening p) => Marshal.FreeHGlobal(SWIGTYPE_p_p_adlx__IADLX3DImageSharpening.getCPtr(p).Handle);

    // The driver side: what the proxies write through the pointers they are given.
    internal static ADLX_RESULT Write(SWIGTYPE_p_bool p, bool value)
    {
        Marshal.WriteByte(SWIGTYPE_p_bool.getCPtr(p).Handle, value ? (byte)1 : (byte)0);
        return ADLX_RESULT.ADLX_OK;
    }

    internal static ADLX_RESULT Write(SWIGTYPE_p_int p, int value)
    {
        Marshal.WriteInt32(SWIGTYPE_p_int.getCPtr(p).Handle, value);
        return ADLX_RESULT.ADLX_OK;
    }

    internal static ADLX_RESULT Write(SWIGTYPE_p_double p, double value)
    {
        Marshal.WriteInt64(SWIGTYPE_p_double.getCPtr(p).Handle, BitConverter.DoubleToInt64Bits(value));
        return ADLX_RESULT.ADLX_OK;
    }

    internal static ADLX_RESULT Write(HandleRef pp, IADLXInterface value)
    {
        Marshal.WriteIntPtr(pp.Handle, value.swigCPtr);
        return ADLX_RESULT.ADLX_OK;
    }

    private static IntPtr Alloc()
    {
        var p = Marshal.AllocHGlobal(sizeof(long));
        Marshal.WriteInt64(p, 0);
        return p;
    }

    /// <summary>
    /// Returns the very object the simulated driver stored, found through its GCHandle, whereas the
    /// SWIG binding wraps the native pointer in a new proxy on each call. A slot still holding the
    /// zero that Alloc wrote makes GCHandle.FromIntPtr throw here, where the binding returns null.
    /// </summary>
    private static T Target<T>(HandleRef pp) where T : IADLXInterface
    {
        var p = Marshal.ReadIntPtr(pp.Handle);
        return (T)GCHandle.FromIntPtr(p).Target!;
    }
}
