/*
 * Implements ILogger by discarding every message, for use when no logger is set.
 */
namespace BRITEZA.PlatformControl.Logging;

internal sealed class NullLogger : ILogger
{
    public void Log(string msg)
    {
    }

    public void LogDebug(string msg)
    {
    }

    public void LogError(string msg)
    {
    }
}
