using System.Security.Cryptography;
using System.Text;
using Eltador.FileSystem;

namespace Eltador.Assets.Local;

/// <summary>
/// Each sub-folder of a source folder is a category: its name, an "icon.png" inside it if there is one,
/// the count of asset definitions below it, and an id derived from the folder name.
/// </summary>
public class LocalCategoryProvider : IFileSystemCategoryProvider
{
    private readonly IFileSystemProvider _fileSystemProvider;

    public LocalCategoryProvider(IFileSystemProvider fileSystemProvider)
    {
        _fileSystemProvider = fileSystemProvider;
    }

    public IReadOnlyDictionary<string, FileBasedCategoryData> GetFileSystemCategories(string sourceDirectory)
    {
        if (!_fileSystemProvider.DirectoryExists(sourceDirectory))
            return null!;

        return _fileSystemProvider.GetDirectories(sourceDirectory).ToDictionary(d => d, d =>
        {
            var name = Path.GetFileName(d);
            var icon = Path.Combine(d, "icon.png");
            return new FileBasedCategoryData
            {
                Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(name.ToUpperInvariant()))),
                EnglishName = name,
                IconPath = _fileSystemProvider.Exists(icon) ? icon : null!,
                Count = _fileSystemProvider.EnumerateFiles(d, "*.asset", SearchOption.AllDirectories).Count()
            };
        });
    }
}
