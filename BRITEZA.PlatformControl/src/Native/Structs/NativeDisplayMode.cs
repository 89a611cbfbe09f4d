/*
 * Mirrors the Win32 DEVMODE structure for display use, so the field order, the field types and the
 * 32-character strings must stay exactly as declared.
 */
using System.Runtime.InteropServices;

namespace BRITEZA.PlatformControl.Native.Structs
{
    /// <summary>
    /// Display mode in the DEVMODE layout that user32's EnumDisplaySettings and ChangeDisplaySettingsEx expect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct NativeDisplayMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        private string _deviceName;
        private short _specVersion;
        private short _driverVersion;
        /// <summary>
        /// Win32 expects this to hold the marshalled size of the struct before the struct is passed
        /// in.
        /// </summary>
        public short Size;
        private short _driverExtra;
        /// <summary>
        /// A bit mask that tells the API which members hold valid values, for example width, height
        /// and refresh rate for a mode change.
        /// </summary>
        public int Fields;
        private int _positionX;
        private int _positionY;
        private int _displayOrientation;
        private int _displayFixedOutput;
        private short _color;
        private short _duplex;
        private short _yResolution;
        private short _ttOption;
        private short _collate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        private string _formName;
        private short _logPixels;
        public int BitsPerPixel;
        public int Width;
        public int Height;
        private int _displayFlags;
        public int RefreshRate;
        private int _icmMethod;
        private int _icmIntent;
        private int _mediaType;
        private int _ditherType;
        private int _reserved1;
        private int _reserved2;
        private int _panningWidth;
        private int _panningHeight;
    }
}
