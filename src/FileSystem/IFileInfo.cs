/*
 * Name, full path and byte length of one file.
 */
namespace Eltador.FileSystem;

public interface IFileInfo
{
    string Name { get; }
    string FullName { get; }
    long Length { get; }
}
