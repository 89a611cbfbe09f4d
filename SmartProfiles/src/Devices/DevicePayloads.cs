/*
 * Builds fixed 64-byte feature reports once, when the type initializes, and shares them as static
 * arrays. GetROGAllyInitialization hands out four of them as an ordered sequence.
 */
using System.Collections.Generic;

namespace SybeTix.Devices;

// ROG Ally controller feature reports: report id 0x5A, 64 bytes.
public static class DevicePayloads
{
    private const byte ReportId = 0x5A;

    private static readonly byte[] ROGAlly_Init = Report(0x41, 0x53, 0x55, 0x53, 0x20, 0x54, 0x65, 0x63, 0x68, 0x2E, 0x49, 0x6E, 0x63, 0x2E); // "ASUS Tech.Inc."

    public static readonly byte[] ROGAlly_ModeGame = Report(0xD1, 0x01, 0x01, 0x01);
    public static readonly byte[] ROGAlly_ModeMouse = Report(0xD1, 0x01, 0x01, 0x03);
    public static readonly byte[] ROGAlly_Flush = Report(0xD1, 0x0A, 0x01);                        // check ready
    public static readonly byte[] ROGAlly_Commit1 = Report(0xD1, 0x0F, 0x20);                      // turbo off
    public static readonly byte[] ROGAlly_Commit2 = Report(0xD1, 0x04, 0x04, 0x00, 0x64, 0x00, 0x64); // stick deadzones
    public static readonly byte[] ROGAlly_Commit3 = Report(0xD1, 0x05, 0x04, 0x00, 0x64, 0x00, 0x64); // trigger deadzones
    public static readonly byte[] ROGAlly_Commit4 = Report(0xD1, 0x06, 0x02, 0x64, 0x64);             // vibration intensity

    /// <summary>
    /// Yields Init, Flush, ModeGame and then Commit1, while ModeMouse and Commit2 to Commit4 are
    /// left out. These are the static arrays themselves, not copies, so a write into one changes
    /// every later use.
    /// </summary>
    public static IEnumerable<byte[]> GetROGAllyInitialization()
    {
        yield return ROGAlly_Init;
        yield return ROGAlly_Flush;
        yield return ROGAlly_ModeGame;
        yield return ROGAlly_Commit1;
    }

    /// <summary>
    /// Byte 0 is ReportId, data fills bytes 1 onward, and the rest stay zero. For example,
    /// Report(0xD1, 0x0A, 0x01) gives 5A D1 0A 01 followed by 60 zero bytes. More than 63 data
    /// bytes makes CopyTo throw.
    /// </summary>
    private static byte[] Report(params byte[] data)
    {
        var report = new byte[64];
        report[0] = ReportId;
        data.CopyTo(report, 1);
        return report;
    }
}
