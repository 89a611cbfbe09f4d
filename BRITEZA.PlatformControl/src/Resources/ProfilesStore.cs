/*
 * Returns fixed strings for profile storage: an empty string, the global file name, the JSON
 * extension, the profiles and games folder names, and log pieces for overrides.
 */
namespace BRITEZA.PlatformControl.Resources;

public static class ProfilesStore
{
    public static string aW() => "";
    public static string @as() => "global.json";
    public static string aT() => ".json";
    public static string at() => "profiles";
    public static string aU() => "games";
    public static string au() => "LoadOverride: looking for the override of ";
    public static string aV() => "LoadOverride: found the override of ";
    public static string av() => "SaveOverride: saving the override of ";
}
