/*
 * Logging contract with normal, debug and error levels, each taking a plain message.
 */
namespace BRITEZA.PlatformControl.Logging;

public interface ILogger
{
    void Log(string msg);
    void LogDebug(string msg);
    void LogError(string msg);
}
