/*
 * Lists the files of one directory as IFileInfo entries.
 */
namespace Eltador.FileSystem;

public interface IDirectoryInfo
{
    IFileInfo[] GetFiles();
}
