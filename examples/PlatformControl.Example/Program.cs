/*
 * Walks through the library's main calls in order. It installs a console logger and the app name
 * for the settings folders, then adopts the existing settings as the global profile. Next it turns
 * per-game profiles on, enters a game, overrides that game's FPS target, prints the merged
 * settings and leaves the game. Last, it prints frame-rate suggestions for a 120 Hz screen and
 * scores one sample frame-timing capture for device class B.
 */
using BRITEZA.PlatformControl.AutoPilot;
using BRITEZA.PlatformControl.Hardware.Display;
using BRITEZA.PlatformControl.Logging;
using BRITEZA.PlatformControl.Settings.Profiles;

// The caller hands in its logger and picks the folders its settings live in.
PlatformLog.SetLogger(new ConsoleLogger());
ProfilesStore.SetAppName("PlatformControl.Example");

// Adopt the app's settings as Global, turn per-game profiles on, then give one game its own FPS target.
ProfileRuntime.InitializeFromExisting();
ProfileRuntime.MutateGlobal(s => s!.PerGameEnabled = true);
ProfileRuntime.EnterGame("game.exe");
ProfileRuntime.MutatePerGame(o => o.SelectedFPSTarget = 40);

// Read before ExitGame, while game.exe is active, so the FPS target of 40 set just above can print
// beside the global one.
var effective = ProfileRuntime.Effective!;
Console.WriteLine($"Effective settings for {ProfileRuntime.ActiveGameId}: TDP mode {effective.TDPMode}, FPS target {effective.SelectedFPSTarget} (global {ProfileRuntime.Global!.SelectedFPSTarget}), FPS limit {effective.SelectedFPSLimit}, refresh rate {effective.SelectedRefreshRate} Hz");
ProfileRuntime.ExitGame();

Console.WriteLine($"Frame-rate targets for a 120 Hz screen: {string.Join(", ", FramerateAdvisor.RecommendTargetFramerates(120))}");

var capture = new AutoPilotScoring.Capture
{
    AvgFps = 58.7,
    Fps1PercentLow = 47.2,
    AvgFrameTimeMs = 17.0,
    P99FrameTimeMs = 24.5,
    P999FrameTimeMs = 31.0,
    PctFramesOver33_33ms = 0.4,
    PctFramesOver50ms = 0.1,
};
var scores = AutoPilotScoring.Compute(capture, AutoPilotScoring.DeviceClass.B);
Console.WriteLine($"AutoPilot rating: {scores.AutoPilotRating} ({scores.AutoPilotRatingLetter}), stability {scores.StabilityScore}, performance {scores.PerformanceScore}");

sealed class ConsoleLogger : ILogger
{
    public void Log(string msg) => Console.WriteLine($"[log] {msg}");
    public void LogDebug(string msg) => Console.WriteLine($"[debug] {msg}");
    public void LogError(string msg) => Console.Error.WriteLine($"[error] {msg}");
}
