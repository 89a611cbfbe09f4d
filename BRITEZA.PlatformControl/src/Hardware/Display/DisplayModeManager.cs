using System.Runtime.InteropServices;
using BRITEZA.PlatformControl.Native;
using BRITEZA.PlatformControl.Native.Structs;

namespace BRITEZA.PlatformControl.Hardware.Display
{
    /// <summary>
    /// Low-level access to worldwide screens information, power supported/available display modes, refresh rates , bit depth etc.
    /// </summary>
    public static class DisplayModeManager
    {
        // Mode index for EnumDisplaySettings
        private const int ENUM_CURRENT_SETTINGS = -1;

        // Fields of the display mode structure
        private const int DM_BITSPERPEL = 0x00040000;
        /// <summary>
        /// The DM_* bits go into Fields and tell Windows which members of the structure hold
        /// values. ApplyDisplayMode sets all four, so width, height, depth and frequency are all
        /// taken from the request.
        /// </summary>
        private const int DM_PELSWIDTH = 0x00080000;
        private const int DM_PELSHEIGHT = 0x00100000;
        private const int DM_DISPLAYFREQUENCY = 0x00400000;

        // Flags for ChangeDisplaySettingsEx
        private const int CDS_TEST = 0x00000002;
        /// <summary>
        /// CDS_UPDATEREGISTRY with CDS_GLOBAL stores the mode for all users so it persists.
        /// CDS_RESET makes Windows apply it even when it equals the current settings.
        /// </summary>
        private const int CDS_UPDATEREGISTRY = 0x00000001;
        private const int CDS_GLOBAL = 0x00000008;
        private const int CDS_RESET = 0x40000000;

        // Result of ChangeDisplaySettingsEx
        private const int DISP_CHANGE_SUCCESSFUL = 0;

        // Native enumeration of display settings
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool EnumDisplaySettings(string? lpszDeviceName, int iModeNum, ref NativeDisplayMode lpDevMode);

        // Native change of display settings
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int ChangeDisplaySettingsEx(string? lpszDeviceName, ref NativeDisplayMode lpDevMode, IntPtr hwnd, uint dwflags, IntPtr lParam);

        /// <summary>
        /// Gets current display mode variables of the provided screen via its Windows screen path name.
        /// </summary>
        /// <param name="deviceName">Valid Windows screen driver path string (e.g. "\.\DISPLAY1").</param>
        /// <returns>NativeDisplayMode record containing all the screen variables.</returns>
        public static NativeDisplayMode? GetCurrentMode(string? deviceName)
        {
            // Size must be set before the call, because Windows uses it to tell which structure
            // layout it was given. Null means Windows reported no current mode for this device
            // name.
            var mode = new NativeDisplayMode { Size = (short)Marshal.SizeOf<NativeDisplayMode>() };
            if (!EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref mode))
                return null;
            return mode;
        }

        /// <summary>
        /// Gets a list of all supported display modes which are valid for the provided screen.
        /// </summary>
        /// <param name="deviceName">Valid Windows screen driver path string (e.g. "\.\DISPLAY1").</param>
        /// <returns>List of VideoMode records, which are supported by the provided screen. The list is sorted descending from the highest resolution.</returns>
        public static List<Hardware.Display.VideoMode> GetAvailableModes(string? deviceName)
        {
            // Walks mode indices from 0 upward until EnumDisplaySettings returns false, so an
            // unknown device yields an empty list.
            var result = new List<Hardware.Display.VideoMode>();
            var seenResolutions = new HashSet<(int width, int height)>();
            int modeIndex = 0;

            while (true)
            {
                // A fresh structure is used for each index so no field from the previous mode
                // carries over. Size is set again for the same reason as in GetCurrentMode.
                var mode = new NativeDisplayMode { Size = (short)Marshal.SizeOf<NativeDisplayMode>() };
                if (!EnumDisplaySettings(deviceName, modeIndex, ref mode))
                    break;

                // normalisiert: width immer >= height
                int width = mode.Width;
                int height = mode.Height;
                // Portrait modes are stored with width and height swapped, e.g. 1080x1920 is
                // listed as 1920x1080, so both orientations of a size count as one entry.
                if (width < height)
                {
                    (width, height) = (height, width);
                }

                // Only the first mode Windows lists for a size is kept. Its BitsPerPixel and
                // RefreshRate are those of that first entry, not the highest available.
                var resKey = (width, height);

                // nur Jede Auflösung nur einmal aufnehmen (egal welche Frequenz/Bpp Windows anbietet)
                if (seenResolutions.Add(resKey))
                {
                    result.Add(new Hardware.Display.VideoMode(width, height, mode.BitsPerPixel, mode.RefreshRate));
                }

                modeIndex++;
            }

            // Sortierung: zuerst nach Width desc, danach Höhe desc, dann Frequenz desc
            return result
                .OrderByDescending(m => m.Width)
                .ThenByDescending(m => m.Height)
                .ThenByDescending(m => m.RefreshRate)
                .ToList();
        }

        /// <summary>
        /// Gets all existent refresh rates in Hz at the give screen resolution in px and bit dept.
        /// </summary>
        /// <param name="deviceName">Valid DISPLAY path, identifying the physical screen e.g. "\.\DISPLAY1"</param>
        /// <param name="width">Target screen width in px.</param>
        /// <param name="height">Target screen height in px.</param>
        /// <param name="bpp">Target bith per pixel value ( mostly 16 or 32)</param>
        /// <returns>Descending sorted list of legal refresh rates for the given screen at the provided resolution ad bit depth.</returns>
        public static List<int> GetFrequenciesForResolution(string? deviceName, int width, int height, int bpp)
        {
            // A set, so a rate offered by several modes is returned once. Width and Height are
            // compared exactly as Windows reports them, without the swap done in
            // GetAvailableModes.
            var result = new HashSet<int>();
            int modeIndex = 0;

            while (true)
            {
                var mode = new NativeDisplayMode { Size = (short)Marshal.SizeOf<NativeDisplayMode>() };
                if (!EnumDisplaySettings(deviceName, modeIndex, ref mode))
                    break;

                if (mode.Width == width &&
                    mode.Height == height &&
                    mode.BitsPerPixel == bpp)
                {
                    result.Add(mode.RefreshRate);
                }
                modeIndex++;
            }

            return result.OrderByDescending(f => f).ToList();
        }

        /// <summary>
        /// Applies the given screen mode (VideoMode) to the provided physical screen. This is, how Windows Display settings screen resolution and Hertz frequency change is realized on low level.
        /// </summary>
        /// <param name="deviceName">Valid DISPLAY path, identifying the physical screen e.g. "\.\DISPLAY1"</param>
        /// <param name="mode">VideoMode record, containing at least all the required properties to change screen mode.</param>
        /// <returns>True, if the screen mode change was successfully applied to the target screen. False otherwise.</returns>
        public static bool ApplyDisplayMode(string deviceName, Hardware.Display.VideoMode mode)
        {
            var devMode = new NativeDisplayMode
            {
                Size = (short)Marshal.SizeOf<NativeDisplayMode>(),
                Width = mode.Width,
                Height = mode.Height,
                BitsPerPixel = mode.BitsPerPixel,
                RefreshRate = mode.RefreshRate,
                Fields = DM_BITSPERPEL |
                         DM_PELSWIDTH |
                         DM_PELSHEIGHT |
                         DM_DISPLAYFREQUENCY
            };

            // CDS_TEST lets Windows reject the mode without touching the screen. A refused mode
            // returns false and leaves the display unchanged.
            int result = ChangeDisplaySettingsEx(deviceName, ref devMode, IntPtr.Zero, CDS_TEST, IntPtr.Zero);
            if (result != DISP_CHANGE_SUCCESSFUL)
                return false;

            result = ChangeDisplaySettingsEx(deviceName, ref devMode, IntPtr.Zero, CDS_RESET | CDS_UPDATEREGISTRY | CDS_GLOBAL, IntPtr.Zero);
            if (result != DISP_CHANGE_SUCCESSFUL)
                return false;

            // Frisch aus Windows holen!
            var current = GetCurrentMode(deviceName);
            // The mode is reread after the change. If it cannot be read, Windows has already
            // reported success, so true is returned.
            if (current is null)
                return true; // Windows war erfolgreich → lieber Erfolg melden

            // Spezialfall 60 Hz: Acer-Screen liefert oft 59 Hz
            if (mode.RefreshRate == 60)
            {
                // A 60 Hz request also counts as met when Windows reports 59, since some screens
                // report that rate for 60 Hz modes.
                if (current.Value.RefreshRate == 59 || current.Value.RefreshRate == 60)
                    return true;
            }

            // Any other rate must match exactly, so a change that Windows accepted but did not
            // carry out still returns false.
            return current.Value.RefreshRate == mode.RefreshRate;
        }
    }
}
