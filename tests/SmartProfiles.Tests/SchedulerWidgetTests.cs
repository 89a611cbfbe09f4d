/*
 * Tests TaskSchedulerService with a scheduler whose ticks are fired by hand, and WidgetMessenger's
 * JSON file exchange in a temporary directory. The service runs each action on every Nth tick; the
 * messenger writes a file named after the app id, and reading it needs a sibling .lock file, which
 * the read then deletes. The Environment collection runs these tests serially with others there,
 * since XDG_DATA_HOME is process-wide.
 */
using System.Text.Json;
using BRITEZA.PlatformControl.Interface;
using BRITEZA.PlatformControl.Managers;
using BRITEZA.PlatformControl.Models;
using BRITEZA.PlatformControl.Scheduler;
using BRITEZA.PlatformControl.Util;

namespace SmartProfiles.Tests;

[Collection("Environment")]
public class SchedulerWidgetTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("widget").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Raises Tick synchronously on the calling thread, so Run returns only after every registered
    /// action has had its turn; Interval, Start and Stop do nothing.
    /// </summary>
    private sealed class ManualScheduler : IScheduler
    {
        public TimeSpan Interval { set { } }
        public event EventHandler? Tick;
        public void Start() { }
        public void Stop() { }
        public void Run(int ticks)
        {
            for (int i = 0; i < ticks; i++)
                Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    [Fact]
    public void Actions_RunEveryNTicks_EvenWhenAnotherThrows()
    {
        var timer = new ManualScheduler();
        using var service = new TaskSchedulerService(timer);
        int every1 = 0, every3 = 0;
        // The throwing action is registered first, so counts of 6 and 2 for the others show that a
        // failure does not stop later actions on the same tick.
        service.RegisterAction(() => throw new InvalidOperationException(), 1);
        service.RegisterAction(() => every1++, 1);
        service.RegisterAction(() => every3++, 3);

        timer.Run(6);

        Assert.Equal(6, every1);
        Assert.Equal(2, every3);
    }

    [Fact]
    public void TickCounterWrap_KeepsTheInterval()
    {
        var timer = new ManualScheduler();
        using var service = new TaskSchedulerService(timer);
        int every7 = 0;
        service.RegisterAction(() => every7++, 7);

        // 70000 ticks divide by 7 exactly, so the count must be 10000 however far the service's
        // tick counter runs; one extra or skipped run changes it.
        timer.Run(70000);

        Assert.Equal(10000, every7);
    }

    [Fact]
    public void RegisterAction_RefusesNullActionAndNonPositiveInterval()
    {
        using var service = new TaskSchedulerService(new ManualScheduler());

        Assert.Equal("action", Assert.Throws<ArgumentNullException>(() => service.RegisterAction(null!, 1)).ParamName);
        Assert.Equal("intervalTicks", Assert.Throws<ArgumentOutOfRangeException>(() => service.RegisterAction(() => { }, 0)).ParamName);
    }

    private string WidgetFile => Path.Combine(_dir, $"zdplatformwidget_{AppStatusManager.UWPAppId}.json");

    private WidgetMessenger NewMessenger()
    {
        // XDG_DATA_HOME points at _dir only while the messenger is built and is restored
        // afterwards, so the tests rely on the messenger taking its file location in its
        // constructor.
        var old = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dir);
        try { return new WidgetMessenger(); }
        finally { Environment.SetEnvironmentVariable("XDG_DATA_HOME", old); }
    }

    [Fact]
    public void SendToWidget_WritesTheObjectAsJson()
    {
        NewMessenger().SendToWidget(new FileMessage { Comando = "fps", Valor = 60 });

        var sent = JsonSerializer.Deserialize<FileMessage>(File.ReadAllText(WidgetFile))!;
        Assert.Equal(("fps", 60), (sent.Comando, sent.Valor));
    }

    [Fact]
    public void ReadFromWidget_NeedsTheLock_ThenReturnsTheMessage_AndRemovesTheLock()
    {
        var messenger = NewMessenger();
        File.WriteAllText(WidgetFile, JsonSerializer.Serialize(new FileMessage { Comando = "tdp", Valor = 12, Key = "k" }));
        // Without the .lock file the read returns null even though the message file is already
        // there.
        Assert.Null(messenger.ReadFromWidget<FileMessage>());

        File.WriteAllText(WidgetFile + ".lock", "");
        var read = messenger.ReadFromWidget<FileMessage>();

        Assert.Equal(("tdp", 12, "k"), (read!.Comando, read.Valor, read.Key));
        Assert.False(File.Exists(WidgetFile + ".lock"));
    }
}
