// Stands in for RTSSSharedMemoryNET's AppEntry: one application hooked by RivaTuner Statistics Server, as read from its shared memory.
namespace RTSSSharedMemoryNET;

public sealed class AppEntry
{
    public int ProcessId { get; internal set; }
    public string Name { get; internal set; } = "";

    // Frame times in microseconds; StatFrameTimeBufPos is the slot the next frame goes to.
    public uint[] StatFrameTimeBuf { get; internal set; } = new uint[1024];
    public uint StatFrameTimeBufPos { get; internal set; }

    public uint StatFrames { get; internal set; }
    public DateTime StatTimeStart { get; internal set; }
    public DateTime StatTimeEnd { get; internal set; }

    internal AppEntry Snapshot() => new AppEntry
    {
        ProcessId = ProcessId,
        Name = Name,
        StatFrameTimeBuf = (uint[])StatFrameTimeBuf.Clone(),
        StatFrameTimeBufPos = StatFrameTimeBufPos,
        StatFrames = StatFrames,
        StatTimeStart = StatTimeStart,
        StatTimeEnd = StatTimeEnd
    };
}
