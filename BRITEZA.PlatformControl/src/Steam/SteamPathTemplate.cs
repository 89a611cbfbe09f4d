/*
 * Replaces the Steam root token in a path with the folder of the Steam library that lists the
 * given game id, as read from libraryfolders.vdf. Returns null when that file is missing or no
 * library lists the game.
 */
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Util;

namespace BRITEZA.PlatformControl.Steam;

public static class SteamPathTemplate
{
    public static string? Expand(string path, string steamRoot, long gameId)
    {
        var vdfPath = Path.Combine(steamRoot, "steamapps", "libraryfolders.vdf");
        if (!File.Exists(vdfPath)) return null;

        foreach (var (_, library) in VdfParser.ParseFile(vdfPath)["libraryfolders"].EnumerateChildren())
        {
            if (library["apps"].Children.ContainsKey(gameId.ToString()))
                return path.Replace(AppConstants.SteamRoot, library.GetString("path"));
        }
        return null;
    }
}
