/*
 * Unpacks every entry of a zip stream into a directory, overwriting existing files; disposing the
 * archive also disposes the stream.
 */
using System.IO.Compression;

namespace Eltador.IO;

public class ZipArchiveExtractor : IZipArchiveExtractor
{
    public void ExtractAll(Stream package, string targetDirectory)
    {
        using var archive = new ZipArchive(package, ZipArchiveMode.Read);
        archive.ExtractToDirectory(targetDirectory, overwriteFiles: true);
    }
}
