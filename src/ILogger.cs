/*
 * Both exception overloads log at Error unless a level is given; plain messages use a fixed method
 * per severity.
 */
namespace Eltador;

/// <summary>
/// Writes the module's log messages.
/// </summary>
public interface ILogger
{
    void LogException(Exception exception, LogLevel level = LogLevel.Error);

    void LogException(Exception exception, string message, LogLevel level = LogLevel.Error);

    void LogError(string message);

    void LogWarning(string message);

    void LogDebug(string message);
}
