/*
 * Constants for the config file suffixes, reg.exe, the registry location of the Steam root and a
 * fallback install path, the path token, and a registry marker and prefix.
 */
namespace BRITEZA.PlatformControl.Managers;

public static class AppConstants
{
    public const string ConfOriginalExt = ".original";
    public const string ConfTweakedExt = ".tweaked";
    public const string RegExePath = "reg.exe";
    public const string EmptyFallback = "";
    public const string DefaultSteamRootPath = @"C:\Program Files (x86)\Steam";
    public const string StorageSteamRootPath = @"Software\Valve\Steam";
    public const string ValueSteamRootPath = "SteamPath";
    /// <summary>
    /// SteamPathTemplate.Expand replaces this token with a library path.
    /// </summary>
    public const string SteamRoot = "STEAM_ROOT";
    public const string RegistryMarker = "WinReg:";
    public const string RegistryHKCUPrefix = @"HKCU\";
    public const string TempExportFile = "temp_export.reg";
}
