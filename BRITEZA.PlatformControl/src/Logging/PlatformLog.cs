/*
 * Routes all logging through one swappable static ILogger, which discards messages until SetLogger
 * installs a real one.
 */
namespace BRITEZA.PlatformControl.Logging;

public static class PlatformLog
{
    private static ILogger _logger = new NullLogger();

    public static void SetLogger(ILogger logger)
    {
        // Passing null puts back the discarding logger.
        _logger = logger ?? new NullLogger();
    }

    public static void Log(string msg)       => _logger.Log(msg);
    public static void LogDebug(string msg)  => _logger.LogDebug(msg);
    public static void LogError(string msg)  => _logger.LogError(msg);
}
