/*
 * Gathers the log files an application leaves under each logs directory and returns them as
 * LogFileData entries for feedback collection. GetAvailableLogFiles walks every directory from
 * IApplicationDirectories and looks in the subfolder named by the subclass's Application value. It
 * lazily yields only files named like Application_*.log. A zero-length file is first passed
 * through GetUpdatedFileInfo, which subclasses may override.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;
using Eltador.Logging.Collection;

namespace Eltador.Feedback;

public abstract class ApplicationLogFileCollector : ILogFileCollector
{
    private readonly IApplicationDirectories _applicationDirectories;
    protected readonly IFileSystemProvider FileSystemProvider;

    public ApplicationLogFileCollector(IFileSystemProvider fileSystemProvider,
        IApplicationDirectories applicationDirectories)
    {
        FileSystemProvider = fileSystemProvider;
        _applicationDirectories = applicationDirectories;
    }

    public IEnumerable<LogFileData> GetAvailableLogFiles()
    {
        foreach (var logDirectory in _applicationDirectories.GetLogsDirectories())
        {
            // The application name serves both as the subfolder name here and as the file name
            // prefix below.
            var applicationLogDir = Path.Combine(logDirectory, Application);
            if (!FileSystemProvider.DirectoryExists(applicationLogDir))
            {
                continue;
            }

            var logFiles = FileSystemProvider.GetDirectoryInfo(applicationLogDir).GetFiles();

            foreach (var logFile in logFiles)
            {
                // Both checks ignore case. For Application "App", the name "app_1.LOG" passes, but
                // "App.log" fails because the underscore is required.
                if (!logFile.Name.StartsWith(Application + "_", StringComparison.InvariantCultureIgnoreCase) || !logFile.Name.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                // Only empty files go through the hook. The base version returns the same object,
                // so without an override nothing changes.
                var fileInfo = logFile.Length == 0 ? GetUpdatedFileInfo(logFile) : logFile;

                yield return new LogFileData(fileInfo)
                {
                    Application = Application,
                    Description = "Log File",
                    Category = LogFileCategory.General
                };
            }
        }
    }

    protected virtual IFileInfo GetUpdatedFileInfo(IFileInfo logFile) => logFile;

    /// <summary>
    /// Supplied by each subclass, and used as both the folder name and the file prefix.
    /// </summary>
    protected abstract string Application { get; }
}
