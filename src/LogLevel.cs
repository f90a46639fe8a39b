namespace Eltador;

/// <summary>
/// Severity of a log message; stored by name in the user settings file.
/// </summary>
public enum LogLevel
{
    Debug,
    Information,
    Warning,
    Error
}
