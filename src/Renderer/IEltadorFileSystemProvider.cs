/*
 * Copies a file for a given settings file type, returning a string.
 */
using Eltador.EltadorSettings;

namespace Eltador.Renderer
{
    public interface IEltadorFileSystemProvider
    {
        string CopyFileToEltador(string filePath, SettingsFileType fileType);
    }
}
