namespace Eltador.Logging.Collection;

/// <summary>
/// Lists the log files of one application for a feedback report.
/// </summary>
public interface ILogFileCollector
{
    IEnumerable<LogFileData> GetAvailableLogFiles();
}
