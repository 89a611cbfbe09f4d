using BRITEZA.PlatformControl.Hardware.Display;
using BRITEZA.PlatformControl.Native.Structs;
using Screen = System.Windows.Forms.Screen;

namespace BRITEZA.PlatformControl.Hardware.Display;

/// <summary>
/// Container of physical screen informations, capabilties and variables as string and native types, mirroring Windows Screen API properties.
/// </summary>
public class ScreenDevice
{
    /// <summary>
    /// Windows device name of the screen. (e.g. "\.\DISPLAY1" )
    /// </summary>
    public string SystemName { get; }       // z.B. \\.\DISPLAY1
    /// <summary>
    /// DISPLAY path as required by Windows API. (e.g. "\.\DISPLAY1")
    /// </summary>
    public string DisplayPath { get; }
    /// <summary>
    /// True if the current screen is set as WIndows primary screen. Otherwaise false.
    /// </summary>
    public bool IsPrimary { get; }
    /// <summary>
    /// VideoMode record containing screen native priperties like width, height, bit depth and frame per second refresh rate, mirroring integer natives of the Windows API
    /// </summary>
    public VideoMode CurrentMode { get; }

    /// <summary>
    /// Builds and displays screen device informations as container.
    /// </summary>
    /// <param name="screen">Native Windows Screen API structure with all screen valid capabilities and meta data.</param>
    /// <param name="currentMode">Latest cururrent diplay mode variable structure containing all relevant screen modes and attributes, required to change them.</param>
    /// <param name="path">DISPLAY path as required by Windows API "\.\DISPLAY1".</param>
    public ScreenDevice(Screen screen, NativeDisplayMode currentMode, string path)
    {
        // All values are captured at construction. If the primary or the mode changes later, a new
        // instance is needed to reflect it.
        SystemName = screen.DeviceName;
        // The name and path differ only when the caller passes a path other than
        // screen.DeviceName.
        DisplayPath = path;
        IsPrimary = screen.Primary;

        // The native mode's fields are copied into a VideoMode record, so the object keeps no link
        // to the native struct.
        CurrentMode = new VideoMode(
            Width: currentMode.Width,
            Height: currentMode.Height,
            BitsPerPixel: currentMode.BitsPerPixel,
            RefreshRate: currentMode.RefreshRate
        );
    }

    /// <summary>
    /// For example, "\\.\DISPLAY1 → 1920x1080@60Hz". Bit depth is not shown.
    /// </summary>
    public override string ToString() =>
        $"{SystemName} → {CurrentMode.Width}x{CurrentMode.Height}@{CurrentMode.RefreshRate}Hz";
}
