/*
 * Appends lines stamped with local time and a level tag to one file under the user's local
 * application data folder, through a single shared instance.
 */
using BRITEZA.PlatformControl.Logging;
using System;
using System.IO;

namespace SmartProfiles.Util
{
    public sealed class Logger : ILogger
    {
        public static Logger Instance { get; } = new Logger();

        private static readonly string LogPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SmartProfiles", "SmartProfiles.log");

        private readonly object _lock = new();

        private Logger() { }

        public void Log(string msg) => Write("INFO", msg);
        public void LogDebug(string msg) => Write("DEBUG", msg);
        public void LogError(string msg) => Write("ERROR", msg);

        private void Write(string level, string msg)
        {
            // The lock orders writes from this process only, not those of another process
            // appending to the same file.
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!);
                // Any IO error propagates out of Log to the caller.
                File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {msg}{Environment.NewLine}");
            }
        }
    }
}
