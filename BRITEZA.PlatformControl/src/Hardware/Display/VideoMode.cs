using BRITEZA.PlatformControl.Native.Structs;

namespace BRITEZA.PlatformControl.Hardware.Display
{
    /// <summary>
    /// Simpolified record for passing display modes to modification, based on a corresponding Win API structure.
    /// </summary>
    public record VideoMode(int Width, int Height, int BitsPerPixel, int RefreshRate);
}
