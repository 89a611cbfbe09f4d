/*
 * Runs RTSSSessionCapture against frame times presented through RTSSHost and checks its figures,
 * saved JSON, error path, process targeting and stopping. Each test hooks a process id; the
 * Capture helper wires the capture's events, presents frames once and awaits whichever end event
 * comes first. Captures last one second with a poll every 20 ms, and Dispose unhooks all apps so
 * hooks do not leak into later tests of the RTSS collection.
 */
using System.Text.Json;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Performance;
using RTSSSharedMemoryNET;

namespace SmartProfiles.Tests;

[Collection("RTSS")]
public sealed class RtssCaptureTests : IDisposable
{
    private static readonly RtssSessionCaptureOptions ShortCapture = new()
    {
        Duration = TimeSpan.FromSeconds(1),
        PollInterval = TimeSpan.FromMilliseconds(20)
    };

    public void Dispose()
    {
        foreach (var app in RTSSHost.GetAppEntries()) RTSSHost.Unhook(app.ProcessId);
    }

    // Starts a capture, presents frames at its first poll (once it has set its baseline) and waits for its end.
    private static async Task<(RtssSessionCaptureResult? Result, string? Error)> Capture(Action<RTSSSessionCapture> start, Action present)
    {
        using var capture = new RTSSSessionCapture(ShortCapture);
        // RunContinuationsAsynchronously keeps the test's await from resuming inline on the thread
        // that raised the capture event; TrySetResult quietly ignores a second completion or
        // error.
        var done = new TaskCompletionSource<(RtssSessionCaptureResult?, string?)>(TaskCreationOptions.RunContinuationsAsynchronously);
        var presented = false;
        // The flag makes the frames be presented only once, on the first progress report, however
        // many polls follow.
        capture.OnProgress += _ => { if (!presented) { presented = true; present(); } };
        capture.OnCompleted += r => done.TrySetResult((r, null));
        capture.OnError += e => done.TrySetResult((null, e));

        start(capture);
        // WaitAsync fails the test with a TimeoutException after 10 seconds instead of hanging
        // when no end event arrives.
        return await done.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task SteadyFramesWithStutters_GiveFiguresAndSavedJson()
    {
        RTSSHost.Hook(4101, "game.exe");
        // 240 frames of 16.667 ms plus 3 of 40 ms total 4120.08 ms, so 243 frames average about
        // 58.98 fps; only the three 40 ms frames exceed 33.33 ms and none exceed 50 ms.
        var frames = Enumerable.Repeat(16.667, 240).Concat(Enumerable.Repeat(40.0, 3)).ToArray();

        var (result, error) = await Capture(c => c.StartCapture(), () => RTSSHost.Present(4101, frames));

        Assert.Null(error);
        Assert.Equal(243, result!.TotalFramesCaptured);
        Assert.InRange(result.AvgFps, 58.5, 60.0);
        Assert.Equal(3, result.FramesOver33_33ms);
        Assert.Equal(0, result.FramesOver50ms);

        var dir = Path.Combine(Path.GetTempPath(), "rtss_" + Guid.NewGuid().ToString("N"));
        // Saving goes under AppBaseSavePath, pointed at a unique temporary directory so Single()
        // finds exactly this capture's JSON file, searched through subfolders.
        AppStatusManager.AppBaseSavePath = dir;
        RTSSSessionCapture.SaveResultAsJson(result);
        var json = JsonDocument.Parse(File.ReadAllText(Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).Single())).RootElement;
        Assert.Equal(243, json.GetProperty("TotalFramesCaptured").GetInt32());
        Assert.Equal(result.AvgFps, json.GetProperty("AvgFps").GetDouble());
        Assert.Equal(3, json.GetProperty("FramesOver33_33ms").GetInt32());
        Directory.Delete(dir, true);
    }

    [Fact]
    public async Task OutOfRangeFrameTimes_AreNotCounted_TooFewValidFramesEndsInError()
    {
        RTSSHost.Hook(4102, "game.exe");
        // Half of the 200 frame times, the 0.05 ms and 1500 ms ones, are far outside a normal
        // range; the capture must end through OnError with no result.
        var frames = Enumerable.Repeat(16.667, 100).Concat(Enumerable.Repeat(0.05, 50)).Concat(Enumerable.Repeat(1500.0, 50)).ToArray();

        var (result, error) = await Capture(c => c.StartCapture(), () => RTSSHost.Present(4102, frames));

        Assert.Null(result);
        Assert.NotNull(error);
    }

    [Fact]
    public async Task StartForProcessId_CapturesThatProcess_AndDoesNotStartWithoutHook()
    {
        RTSSHost.Hook(4103, "first.exe");
        RTSSHost.Hook(4104, "second.exe");

        // The two processes get different frame counts, 150 and 130, so a total of 150 and 1000 /
        // 20 = 50 fps show that only process 4103 was measured.
        var (result, err) = await Capture(c => c.StartForProcessId(4103), () =>
        {
            RTSSHost.Present(4103, Enumerable.Repeat(20.0, 150).ToArray());
            RTSSHost.Present(4104, Enumerable.Repeat(10.0, 130).ToArray());
        });

        Assert.Null(err);
        Assert.Equal(4103, result!.TargetProcessId);
        Assert.Equal(150, result.TotalFramesCaptured);
        Assert.Equal(50.0, result.AvgFps);

        RTSSHost.Unhook(4103);
        RTSSHost.Unhook(4104);
        // With both processes unhooked, starting for 4103 must leave the capture not running.
        using var idle = new RTSSSessionCapture(ShortCapture);
        idle.StartForProcessId(4103);
        Assert.False(idle.IsRunning);
    }

    [Fact]
    public async Task StopDuringAPoll_EndsTheCaptureOnce()
    {
        RTSSHost.Hook(4105, "game.exe");
        using var capture = new RTSSSessionCapture(ShortCapture);
        var ends = 0;
        // Stop is called from inside the progress handler, during a poll; ends is counted with
        // Interlocked because the events may come from another thread, and it must reach exactly
        // 1.
        capture.OnProgress += _ => capture.Stop();
        capture.OnCompleted += _ => Interlocked.Increment(ref ends);
        capture.OnError += _ => Interlocked.Increment(ref ends);

        capture.StartCapture();
        // 200 ms leaves time for several 20 ms polls, so the stop from the first progress report
        // has taken effect.
        await Task.Delay(200);

        Assert.False(capture.IsRunning);
        Assert.Equal(1, ends);
    }
}
