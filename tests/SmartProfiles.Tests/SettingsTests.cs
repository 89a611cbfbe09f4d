/*
 * Drives ProfileRuntime through game entry, exit and settings changes, with ProfilesStore writing
 * files under a fresh temporary directory per test. Start installs global settings with a 60 fps
 * target and initialises the runtime from them; the tests then check which value Effective reports
 * as per-game overrides, global changes and a forced TDP mode are applied and removed.
 */
using BRITEZA.PlatformControl.Devices;
using BRITEZA.PlatformControl.Settings.Profiles;

namespace SmartProfiles.Tests;

[Collection("Settings")]
public class SettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("settings").FullName;

    /// <summary>
    /// xUnit builds a new instance for each test, so each test keeps its profiles in its own
    /// directory.
    /// </summary>
    public SettingsTests() => ProfilesStore.SetAppName(_dir);

    public void Dispose()
    {
        // Leaving the game first keeps runtime game state from carrying into the next test before
        // the directory is deleted.
        ProfileRuntime.ExitGame();
        Directory.Delete(_dir, true);
    }

    private static void Start(bool perGame)
    {
        ZDAppSettings.SetSettings(new AppSettings { PerGameEnabled = perGame, SelectedFPSTarget = 60 });
        ProfileRuntime.InitializeFromExisting();
    }

    [Fact]
    public void PerGameOverride_IsSavedLaidOverGlobal_DroppedOnExit_AndReadBack()
    {
        Start(perGame: true);

        ProfileRuntime.EnterGame("game.exe");
        ProfileRuntime.MutatePerGame(o => o.SelectedFPSTarget = 40);
        Assert.Equal(40, ProfileRuntime.Effective!.SelectedFPSTarget);
        Assert.True(File.Exists(ProfilesStore.GamePath("game")));

        ProfileRuntime.ExitGame();
        Assert.Equal(60, ProfileRuntime.Effective!.SelectedFPSTarget);

        // Re-entering the same game brings back 40, the override saved for it earlier.
        ProfileRuntime.EnterGame("game.exe");
        Assert.Equal(40, ProfileRuntime.Effective!.SelectedFPSTarget);
    }

    [Fact]
    public void PerGameOff_MutateGlobal_ChangesGlobal_AndIsSaved()
    {
        Start(perGame: false);

        ProfileRuntime.EnterGame("game.exe");
        ProfileRuntime.MutateGlobal(s => s!.SelectedFPSTarget = 45);

        Assert.Equal(45, ProfileRuntime.Global!.SelectedFPSTarget);
        Assert.Equal(45, ProfileRuntime.Effective!.SelectedFPSTarget);
        // With per-game off the change lands in the global profile and no per-game file appears;
        // LoadGlobal confirms 45 was written to disk.
        Assert.False(File.Exists(ProfilesStore.GamePath("game")));
        var loaded = Assert.IsType<AppSettings>(ProfilesStore.LoadGlobal(new AppSettings()));
        Assert.Equal(45, loaded.SelectedFPSTarget);
    }

    [Fact]
    public void ForcedTDPMode_WinsOverProfile_UntilClearedWithNull()
    {
        Start(perGame: false);

        ProfileRuntime.ForceTDPMode(ZDConstant.TDP_AUTOMATIC);
        ProfileRuntime.MutateGlobal(s => s!.TDPMode = ZDConstant.TDP_CUSTOM);
        Assert.Equal(ZDConstant.TDP_AUTOMATIC, ProfileRuntime.Effective!.TDPMode);

        // Passing null removes the forced mode, so the TDP_CUSTOM value set on the global profile
        // shows through.
        ProfileRuntime.ForceTDPMode(null!);
        Assert.Equal(ZDConstant.TDP_CUSTOM, ProfileRuntime.Effective!.TDPMode);
    }
}
