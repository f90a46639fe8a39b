using Eltador.FileSystem;

namespace Eltador.Logging.Collection;

/// <summary>
/// A log file found by a collector.
/// </summary>
public sealed class LogFileData(IFileInfo file)
{
    public IFileInfo File { get; } = file;
    public string? Application { get; init; }
    public string? Description { get; init; }
    public LogFileCategory Category { get; init; }
}
