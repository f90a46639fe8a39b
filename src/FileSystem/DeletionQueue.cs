/*
 * Collects file and directory paths to delete later and deletes them in one batch, also on
 * Dispose. Both sets share the lock on _files, so adding and executing never overlap. A duplicate
 * path is not queued twice and its add returns false.
 */
using System.IO;

namespace Eltador.FileSystem;

/// <summary>
/// Deletes queued files and directories when asked and on dispose; entries that could not be
/// deleted stay queued for the next try.
/// </summary>
public sealed class DeletionQueue : IDeletionQueue
{
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly HashSet<string> _files = new();
    private readonly HashSet<string> _directories = new();

    public DeletionQueue(IFileSystemProvider fileSystemProvider)
    {
        _fileSystemProvider = fileSystemProvider;
    }

    public bool AddFileDeletion(string file)
    {
        lock (_files) return _files.Add(file);
    }

    public bool AddDirectoryDeletion(string directory)
    {
        lock (_files) return _directories.Add(directory);
    }

    public void ExecuteQueuedDeletions()
    {
        lock (_files)
        {
            // RemoveWhere drops a path only when its deletion succeeded; IO and access errors
            // leave it queued for the next call.
            _files.RemoveWhere(f => TryDelete(f, () => _fileSystemProvider.Delete(f)));
            // A directory that no longer exists counts as done; any other is deleted with its
            // whole contents.
            _directories.RemoveWhere(d => !_fileSystemProvider.DirectoryExists(d) || TryDelete(d, () => _fileSystemProvider.DeleteDirectory(d, true)));
        }
    }

    public void Dispose() => ExecuteQueuedDeletions();

    private static bool TryDelete(string path, Action delete)
    {
        try
        {
            delete();
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }
}
