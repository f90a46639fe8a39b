/*
 * Extracts an archive read from a stream into a target directory.
 */
namespace Eltador.IO;

public interface IZipArchiveExtractor
{
	void ExtractAll(Stream package, string targetDirectory);
}
