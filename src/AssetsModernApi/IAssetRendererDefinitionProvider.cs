using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.Assets;
using Eltador.Cad.Assets;
using AssetSourceType = Eltador.Assets.AssetSourceType;
using Asset = Eltador.FileFormats.AssetFormat.Asset;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Extends renderer data access with the full renderer definition, resolved per asset source.
/// </summary>
public interface IAssetRendererDefinitionProvider : IAssetRendererDataProvider
{
    /// <summary>
    /// Gets the full definition for an asset using the provided source.
    /// </summary>
    /// <param name="assetId">The identifier of the asset.</param>
    /// <param name="source">The source of the asset.</param>
    /// <returns>An object representing the asset definition.</returns>
    Asset GetAssetRendererDefinition(Guid assetId, AssetSourceType source);

    /// <summary>
    /// Constructs a full path to the cached renderer definition file (.asset.rb) of a specific asset.
    /// This doesn't perform any IO and won't verify that the file exists.
    /// </summary>
    /// <returns>The path to the asset's main renderer definition file.</returns>
    string GetPathToCachedAssetRendererDefinition(Guid assetId, AssetSourceType source);
}
