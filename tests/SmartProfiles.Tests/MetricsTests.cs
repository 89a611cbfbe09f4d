/*
 * Reads live CPU and RTSS frame metrics through MetricsManager and inspects its internal _current
 * snapshot after each read. The FPS test drives RTSSHost directly, hooking a process id and
 * presenting frame times for it.
 */
using BRITEZA.PlatformControl.Metrics;
using LibreHardwareMonitor.Hardware;
using RTSSSharedMemoryNET;

namespace SmartProfiles.Tests;

[Collection("RTSS")]
public sealed class MetricsTests
{
    [Fact]
    public void ReadCpuFast_GivesUsageWithin0To100_FreshTimestamp_AndClockWhereReported()
    {
        using var metrics = new MetricsManager();
        Thread.Sleep(600); // past the reader's 500 ms throttle, so /proc/stat is read again
        var before = DateTime.UtcNow;

        metrics.ReadCpuFast();

        var m = metrics._current;
        Assert.InRange(m.CpuUsage, 0f, 100f);
        Assert.InRange(m.Timestamp, before, DateTime.UtcNow);
        // The clock is checked only when the host's CPU exposes a Clock sensor, so the test also
        // passes where none is reported.
        if (metrics._host.Cpu!.Sensors.Any(s => s.SensorType == SensorType.Clock))
            Assert.True(m.CpuClock > 0);
    }

    [Fact]
    public void ReadFps_IsZeroUntilHooked_ThenTheHookedGamesFrameRate()
    {
        // Unhooks every app left by earlier tests so the first read sees no hooked game and must
        // give 0.
        foreach (var app in RTSSHost.GetAppEntries()) RTSSHost.Unhook(app.ProcessId);
        using var metrics = new MetricsManager();

        metrics.ReadFps();
        Assert.Equal(0f, metrics._current.Fps);

        RTSSHost.Hook(4201, "game.exe");
        try
        {
            RTSSHost.Present(4201, Enumerable.Repeat(20.0, 30).ToArray());
            metrics.ReadFps();
            // Thirty 20 ms frames give 1000 / 20 = 50 fps and a 20 ms frametime.
            Assert.Equal(50f, metrics._current.Fps, 0.01f);
            Assert.Equal(20f, metrics._current.Frametime, 0.01f);
        }
        finally
        {
            RTSSHost.Unhook(4201);
        }
    }
}
