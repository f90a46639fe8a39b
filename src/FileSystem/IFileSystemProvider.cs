using System.IO;

namespace Eltador.FileSystem;

/// <summary>
/// The file system as the module uses it, so that it can be replaced.
/// </summary>
public interface IFileSystemProvider
{
    bool Exists(string path);
    bool DirectoryExists(string path);
    void CreateDirectory(string? path);
    void Delete(string path);
    void DeleteDirectory(string path, bool recursive);
    void Copy(string source, string destination, bool overwrite);
    void Move(string source, string destination);
    Stream Create(string path);
    TextWriter CreateText(string path);
    Stream OpenRead(string path);

    /// <summary>
    /// Opens the file for writing; an existing file is truncated.
    /// </summary>
    Stream OpenWrite(string path);

    byte[] ReadAllBytes(string path);
    string ReadAllText(string path);
    Task<string> ReadAllTextAsync(string path);
    void WriteAllBytes(string path, byte[] bytes);
    void WriteAllText(string path, string contents);
    Task WriteAllTextAsync(string path, string contents);
    IEnumerable<string> EnumerateFiles(string directory, string searchPattern, SearchOption searchOption);
    IEnumerable<string> GetDirectories(string directory);
    IFileInfo GetFileInfo(string path);
    IDirectoryInfo GetDirectoryInfo(string directory);
    DateTime GetLastWriteTime(string path);
}
