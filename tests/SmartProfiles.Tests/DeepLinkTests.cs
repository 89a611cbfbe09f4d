using System.Text.Json;
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Models;
using BRITEZA.PlatformControl.Steam;
using BRITEZA.PlatformControl.Util;

namespace SmartProfiles.Tests;

[Collection("RTSS")] // RtssCaptureTests also sets AppStatusManager.AppBaseSavePath
public class DeepLinkTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("deeplink").FullName;

    public DeepLinkTests() => AppStatusManager.AppBaseSavePath = _dir;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ExistingConfig_IsLaunched_BackedUpOnce_AndSavedConfigRoundTrips()
    {
        string configPath = Path.Combine(_dir, "GameUserSettings.ini");
        File.WriteAllText(configPath, "original");

        // The config file exists here, which is what counts as launched.
        Assert.True(AutoPilotPlusManager.CheckGameLaunched(configPath));
        string expanded = AutoPilotPlusManager.ExpandVariables(configPath, 0);
        AutoPilotPlusManager.BackupConf_File(expanded);
        File.WriteAllText(expanded, "steps");
        // The second backup runs after the file changed to "steps". The backup must still hold
        // "original", so an existing backup is never overwritten.
        AutoPilotPlusManager.BackupConf_File(expanded);
        Assert.Equal("original", File.ReadAllText(expanded + AppConstants.ConfOriginalExt));

        var conf = new ConfigSteps { id = 7, igdbid = 1942, title = "The Witcher 3", steps = "steps", powergpu = 1, res_width = 1920, res_height = 1080 };
        AutoPilotPlusManager.SaveConfig(conf.igdbid + ".json", conf);
        // Comparing serialized text checks every field without ConfigSteps having to define
        // equality.
        Assert.Equal(JsonSerializer.Serialize(conf), JsonSerializer.Serialize(AutoPilotPlusManager.GetConfig("1942.json")));
    }

    [Fact]
    public void MissingConfig_IsNotLaunched_AndUnknownConfigIsNull()
    {
        Assert.False(AutoPilotPlusManager.CheckGameLaunched(Path.Combine(_dir, "missing.ini")));
        Assert.Null(AutoPilotPlusManager.GetConfig("unknown.json"));
    }

    [Fact]
    public void SteamPathTemplate_UsesTheLibraryHoldingTheGame()
    {
        // Library B has a space in its path. Only libA holds libraryfolders.vdf, and libA is
        // passed as the Steam root.
        string libA = Path.Combine(_dir, "Steam"), libB = Path.Combine(_dir, "Library B");
        Directory.CreateDirectory(Path.Combine(libA, "steamapps"));
        File.WriteAllText(Path.Combine(libA, "steamapps", "libraryfolders.vdf"), $$"""
            "libraryfolders"
            {
                "0" { "path" "{{libA}}" "apps" { "228980" "1000" } }
                "1" { "path" "{{libB}}" "apps" { "292030" "2000" } }
            }
            """);
        string path = AppConstants.SteamRoot + "/steamapps/common/The Witcher 3/user.settings";

        // App 292030 is listed under library "1", so the root in the template becomes libB. An app
        // listed in no library gives null.
        Assert.Equal(libB + "/steamapps/common/The Witcher 3/user.settings", SteamPathTemplate.Expand(path, libA, 292030));
        Assert.Null(SteamPathTemplate.Expand(path, libA, 12345));
    }

    [Fact]
    public void VdfParser_ReadsNestedBlocksEscapesAndComments()
    {
        // In the raw string, "C:\\Games\\Steam" is VDF escaping that must read back with single
        // backslashes. A \" inside a key is kept as a quote.
        var root = VdfParser.Parse("""
            // library list
            "libraryfolders"
            {
                "0"
                {
                    "path" "C:\\Games\\Steam" // comment after a value
                    "say \"hi\"" "yes"
                }
            }
            """);

        Assert.Equal(@"C:\Games\Steam", root["libraryfolders"]["0"].GetString("path"));
        Assert.Equal("yes", root["libraryfolders"]["0"].GetString("say \"hi\""));
    }

    [Fact]
    public void VdfParser_MissingValue_Throws()
    {
        // The key "path" is followed directly by '}' with no value.
        Assert.Throws<FormatException>(() => VdfParser.Parse("\"libraryfolders\" { \"path\" }"));
    }
}
