/*
 * Returns fixed strings for processor detection: a vendor name and a device name, the
 * Win32_Processor query and its Name property, a fallback for an unknown CPU, and bracketed log
 * pieces.
 */
namespace BRITEZA.PlatformControl.Resources;

public static class ProcessorManager
{
    public static string aZ() => "AMD";
    public static string BA() => "LegionGo";
    public static string Ba() => "SELECT * FROM Win32_Processor";
    public static string BB() => "Name";
    public static string Bb() => "Unknown CPU";
    public static string ay() => "ProcessorManager - > CPU: [";
    public static string az() => "ProcessorManager - > AMD CPU on device: [";
    public static string H() => "]";
}
