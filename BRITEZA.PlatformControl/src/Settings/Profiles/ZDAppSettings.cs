/*
 * Holds the process-wide settings and loads them lazily, on first access, from settings.json under
 * the user's application data folder. SetSettings replaces the instance, and Save writes whatever
 * Settings holds after creating the folder.
 */
namespace BRITEZA.PlatformControl.Settings.Profiles;

using System.Text.Json;

using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Util;

public static class ZDAppSettings
{
    private static IAppSettings? _settings;

    private static string SettingsPath
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppStatusManager.AppName, "settings.json");

    public static IAppSettings Settings => _settings ??= Load();

    public static void SetSettings(IAppSettings settings) => _settings = settings;

    public static void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(Settings, ZDJson.Options));
    }

    /// <summary>
    /// A missing file or a null result gives a fresh AppSettings with its defaults.
    /// </summary>
    private static IAppSettings Load()
        => File.Exists(SettingsPath)
            ? JsonSerializer.Deserialize<IAppSettings>(File.ReadAllText(SettingsPath), ZDJson.Options) ?? new AppSettings()
            : new AppSettings();
}
