// Stands in for the RivaTuner Statistics Server host: hooks processes, publishes their frame times and keeps the framerate limit.
namespace RTSSSharedMemoryNET;

public static class RTSSHost
{
    private static readonly object Gate = new();
    private static readonly List<AppEntry> Entries = new();
    private static int _framerateLimit;

    public static int FramerateLimit
    {
        get { lock (Gate) return _framerateLimit; }
        set { lock (Gate) _framerateLimit = value; }
    }

    public static void Hook(int processId, string name)
    {
        lock (Gate)
        {
            Entries.RemoveAll(e => e.ProcessId == processId);
            var now = DateTime.UtcNow;
            Entries.Add(new AppEntry { ProcessId = processId, Name = name, StatTimeStart = now, StatTimeEnd = now });
        }
    }

    public static void Unhook(int processId)
    {
        lock (Gate) Entries.RemoveAll(e => e.ProcessId == processId);
    }

    public static void Present(int processId, params double[] frameTimesMs)
    {
        lock (Gate)
        {
            var app = Entries.Find(e => e.ProcessId == processId)
                      ?? throw new InvalidOperationException($"Process {processId} is not hooked.");
            foreach (var ms in frameTimesMs)
            {
                app.StatFrameTimeBuf[app.StatFrameTimeBufPos] = (uint)Math.Round(ms * 1000.0);
                app.StatFrameTimeBufPos = (app.StatFrameTimeBufPos + 1) % (uint)app.StatFrameTimeBuf.Length;
                app.StatFrames++;
                app.StatTimeEnd = app.StatTimeEnd.AddTicks((long)Math.Round(ms * TimeSpan.TicksPerMillisecond));
            }
        }
    }

    // Snapshots of the hooked applications, in the order they were hooked.
    public static AppEntry[] GetAppEntries()
    {
        lock (Gate) return Entries.Select(e => e.Snapshot()).ToArray();
    }
}
