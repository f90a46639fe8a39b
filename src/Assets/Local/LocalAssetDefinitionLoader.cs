using Eltador.FileSystem;

namespace Eltador.Assets.Local;

/// <summary>
/// Loads the definitions of the user's own assets, found through the <see cref="LocalAssetIndex"/>.
/// </summary>
public class LocalAssetDefinitionLoader(LocalAssetIndex assetIndex, AssetDefinitionParser parser, IFileSystemProvider fileSystemProvider,
    LocalAssetDefinitionCache definitionCache) : FileSystemAssetDefinitionLoader(assetIndex, parser, fileSystemProvider, definitionCache);
