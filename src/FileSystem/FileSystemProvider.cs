/*
 * Implements IFileSystemProvider by passing each call straight to File, Directory, FileInfo and
 * DirectoryInfo, so exceptions from those classes reach the caller unchanged. FileInfo and
 * DirectoryInfo are wrapped in small private classes that expose only the members of IFileInfo and
 * IDirectoryInfo.
 */
using System.IO;

namespace Eltador.FileSystem;

/// <summary>
/// <see cref="IFileSystemProvider"/> over System.IO.
/// </summary>
public sealed class FileSystemProvider : IFileSystemProvider
{
    public bool Exists(string path) => File.Exists(path);
    public bool DirectoryExists(string path) => Directory.Exists(path);

    public void CreateDirectory(string? path)
    {
        // Null and empty paths are skipped, which covers Path.GetDirectoryName giving null for a
        // root or an empty string for a bare file name.
        if (!string.IsNullOrEmpty(path)) Directory.CreateDirectory(path);
    }

    public void Delete(string path) => File.Delete(path);
    public void DeleteDirectory(string path, bool recursive) => Directory.Delete(path, recursive);
    public void Copy(string source, string destination, bool overwrite) => File.Copy(source, destination, overwrite);
    public void Move(string source, string destination) => File.Move(source, destination);
    public Stream Create(string path) => File.Create(path);
    public TextWriter CreateText(string path) => File.CreateText(path);
    public Stream OpenRead(string path) => File.OpenRead(path);
    /// <summary>
    /// FileMode.Create truncates an existing file, unlike File.OpenWrite, which would leave old
    /// bytes past the end of the new content.
    /// </summary>
    public Stream OpenWrite(string path) => new FileStream(path, FileMode.Create, FileAccess.Write);
    public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);
    public string ReadAllText(string path) => File.ReadAllText(path);
    public Task<string> ReadAllTextAsync(string path) => File.ReadAllTextAsync(path);
    public void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);
    public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
    public Task WriteAllTextAsync(string path, string contents) => File.WriteAllTextAsync(path, contents);
    public IEnumerable<string> EnumerateFiles(string directory, string searchPattern, SearchOption searchOption) => Directory.EnumerateFiles(directory, searchPattern, searchOption);
    public IEnumerable<string> GetDirectories(string directory) => Directory.GetDirectories(directory);
    public IFileInfo GetFileInfo(string path) => new FileInfoWrapper(new FileInfo(path));
    public IDirectoryInfo GetDirectoryInfo(string directory) => new DirectoryInfoWrapper(new DirectoryInfo(directory));
    public DateTime GetLastWriteTime(string path) => File.GetLastWriteTime(path);

    private sealed class FileInfoWrapper(FileInfo info) : IFileInfo
    {
        public string Name => info.Name;
        public string FullName => info.FullName;
        /// <summary>
        /// FileInfo reads the length when asked, so this throws FileNotFoundException for a file
        /// that does not exist.
        /// </summary>
        public long Length => info.Length;
    }

    private sealed class DirectoryInfoWrapper(DirectoryInfo info) : IDirectoryInfo
    {
        /// <summary>
        /// Lists only the directory's top-level files, each in a new wrapper; throws if the
        /// directory does not exist.
        /// </summary>
        public IFileInfo[] GetFiles() => info.GetFiles().Select(f => (IFileInfo)new FileInfoWrapper(f)).ToArray();
    }
}
