/*
 * Stores profile data as files under the roaming application data folder: one global settings
 * file, plus one override file per game id in a subfolder. SetAppName must run before any other
 * member, because the roots start empty and every path is built from them.
 */
namespace BRITEZA.PlatformControl.Settings.Profiles;

using System.Linq;
using System.Text.Json;

using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Models;
using BRITEZA.PlatformControl.Util;

public static class ProfilesStore
{
    private static string _app = global::BRITEZA.PlatformControl.Resources.ProfilesStore.aW();

    /// <summary>
    /// These stay empty until SetAppName runs, so paths built before that are relative, and
    /// EnsureDirs throws on the empty string.
    /// </summary>
    private static string _profilesRoot = string.Empty;
    private static string _gamesDir = string.Empty;

    public static string GlobalPath
        => Path.Combine(_profilesRoot, global::BRITEZA.PlatformControl.Resources.ProfilesStore.@as());

    public static string GamePath(string gameId)
        => Path.Combine(_gamesDir, $"{gameId}{(global::BRITEZA.PlatformControl.Resources.ProfilesStore.aT())}");

    public static void SetAppName(string appName)
    {
        _app = appName;
        AppStatusManager.AppName = appName;

        // The root is ApplicationData, then the app name, then a folder named from resources; the
        // games folder sits one level below the root.
        _profilesRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProfilesStore._app, global::BRITEZA.PlatformControl.Resources.ProfilesStore.at());
        _gamesDir = Path.Combine(_profilesRoot, global::BRITEZA.PlatformControl.Resources.ProfilesStore.aU());
    }

    public static void EnsureDirs()
    {
        Directory.CreateDirectory(_profilesRoot);
        Directory.CreateDirectory(_gamesDir);
    }

    public static IAppSettings LoadGlobal(IAppSettings fallback)
    {
        EnsureDirs();
        // A missing file is created from fallback and fallback is returned; a file holding JSON
        // null also yields fallback.
        if (!File.Exists(GlobalPath))
        {
            SaveGlobal(fallback);
            return fallback;
        }

        var json = File.ReadAllText(GlobalPath);
        return JsonSerializer.Deserialize<IAppSettings>(json, ZDJson.Options) ?? fallback;
    }

    public static void SaveGlobal(IAppSettings settings)
    {
        EnsureDirs();
        // The file is written indented with new serializer options, not with the ZDJson.Options
        // that LoadGlobal reads with.
        File.WriteAllText(GlobalPath, JsonSerializer.Serialize(
            settings, new JsonSerializerOptions { WriteIndented = true }));
    }

    public static GameOverrides? LoadOverride(string gameId)
    {
        PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfilesStore.au())}{gameId}");
        var path = GamePath(gameId);
        // Returns null when no file exists for this id.
        if (!File.Exists(path))
            return null;

        PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfilesStore.aV())}{gameId}");

        var json = File.ReadAllText(path);
        return JsonSerializer.Deserialize<GameOverrides>(json);
    }

    public static void SaveOverride(string gameId, GameOverrides ov)
    {
        // Control characters other than newline, carriage return and tab are removed, and the
        // stripped id names the file: for example, "Foo" followed by U+0001 is saved under Foo.
        var cleanId = new string(gameId.Where(c => !char.IsControl(c) || c == '\n' || c == '\r' || c == '\t').ToArray());
        PlatformLog.Log($"{(global::BRITEZA.PlatformControl.Resources.ProfilesStore.av())}{cleanId}");

        EnsureDirs();
        File.WriteAllText(GamePath(cleanId), JsonSerializer.Serialize(ov, new JsonSerializerOptions { WriteIndented = true }));
    }

    public static void ResetOverride(string gameId)
    {
        var path = GamePath(gameId);
        // A missing file is not an error; nothing happens.
        if (File.Exists(path))
            File.Delete(path);
    }
}
