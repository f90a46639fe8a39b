/*
 * Loads stored settings from a path. Raw bytes come from the file system provider, and the
 * converter turns them into XML that the shared serializer can read. The sanitizer then adjusts
 * the deserialized object in place before it is returned.
 */
using System.IO;
using System.Xml.Serialization;

namespace Eltador.EltadorSettings.Legacy;

public class FileSystemSettingsProvider : ISettingsProvider
{
    public static XmlSerializer XmlSerializer { get; } = new(typeof(SettingsData));

    private readonly ISettingsConverter _settingsConverter;
    private readonly ISettingsSanitizer _settingsSanitizer;
    private readonly Eltador.FileSystem.IFileSystemProvider _fileSystemProvider;

    public FileSystemSettingsProvider(ISettingsConverter settingsConverter, ISettingsSanitizer settingsSanitizer, Eltador.FileSystem.IFileSystemProvider fileSystemProvider)
    {
        _settingsConverter = settingsConverter;
        _settingsSanitizer = settingsSanitizer;
        _fileSystemProvider = fileSystemProvider;
    }

    public SettingsData Read(string filePath)
    {
        var storedContent = _fileSystemProvider.ReadAllBytes(filePath);

        // Conversion runs before deserialization, so the serializer sees the converter's output
        // and not the stored bytes.
        using var fileStream = new MemoryStream(_settingsConverter.ConvertToDeserializableState(storedContent));
        var settings = (SettingsData) XmlSerializer.Deserialize(fileStream);
        _settingsSanitizer.Sanitize(settings);

        return settings;
    }
}
