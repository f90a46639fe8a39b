using Eltador.FileSystem;
using Newtonsoft.Json;

namespace Eltador.EltadorSettings;

/// <summary>
/// Writes settings, such as a visual preset, to a JSON file and reads them back.
/// </summary>
public class SettingsImporterExporter
{
	private readonly IFileSystemProvider _fileSystemProvider;

	public SettingsImporterExporter(IFileSystemProvider fileSystemProvider)
	{
		_fileSystemProvider = fileSystemProvider;
	}

	public void Export(string fileName, SettingsData settings) =>
		_fileSystemProvider.WriteAllText(fileName, JsonConvert.SerializeObject(settings, Formatting.Indented));

	public SettingsData Import(string fileName) => JsonConvert.DeserializeObject<SettingsData>(_fileSystemProvider.ReadAllText(fileName))!;
}
