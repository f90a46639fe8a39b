/*
 * Appends timestamped lines to a log file in the application's logs directory, opening and closing
 * the file on every call. Each line holds the local time to the millisecond, the level in brackets
 * and the message; exception entries carry the exception's full ToString text.
 */
using System.IO;

namespace Eltador;

/// <summary>
/// Appends each message as one line to Eltador.log in the logs directory.
/// </summary>
public sealed class FileLogger : ILogger
{
    private readonly string _logFile;
    private readonly object _lock = new();

    public FileLogger(IApplicationDirectories applicationDirectories)
    {
        _logFile = Path.Combine(applicationDirectories.Logs, "Eltador.log");
    }

    public void LogException(Exception exception, LogLevel level = LogLevel.Error) => Log(level, exception.ToString());

    public void LogException(Exception exception, string message, LogLevel level = LogLevel.Error) => Log(level, $"{message}: {exception}");

    public void LogError(string message) => Log(LogLevel.Error, message);

    public void LogWarning(string message) => Log(LogLevel.Warning, message);

    public void LogDebug(string message) => Log(LogLevel.Debug, message);

    private void Log(LogLevel level, string message)
    {
        // The lock keeps this instance's concurrent calls from interleaving lines; creating the
        // directory each time brings back a deleted logs folder.
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_logFile)!);
            File.AppendAllText(_logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
        }
    }
}
