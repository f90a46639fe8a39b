/*
 * Looks up display names for asset references and returns them as a map from reference to name.
 * References are grouped by source: server assets are fetched with one query per group, and other
 * sources are read one definition at a time through a loader picked per group. Any exception is
 * logged and the names gathered up to that point are returned, so the result may be partial or
 * empty.
 */
using Eltador.AssetDeployment2.Dto.Variants;
using Eltador.Assets.Local;
using Eltador.AssetsModernApi;
using Eltador.Cad.Assets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Assets;

public sealed class AssetNameProvider : IAssetNameProvider
{
  public AssetNameProvider(
    IAssetComponentResolver assetComponentResolver,
    Func<FileSystemAssetDefinitionLoader> offlineAssetDefinitionLoaderFactory,
    IAssetQueryExecutor assetQueryExecutor,
    IAssetLibrarySourceState assetLibrarySourceState,
    ILogger logger)
  {
    _assetComponentResolver = assetComponentResolver;
    _offlineAssetDefinitionLoaderFactory = offlineAssetDefinitionLoaderFactory;
    _assetQueryExecutor = assetQueryExecutor;
    _assetLibrarySourceState = assetLibrarySourceState;
    _logger = logger;
  }

  public async Task<Dictionary<AssetReference, string>> TryGetNamesAsync(
    IEnumerable<AssetReference> assets,
    CancellationToken cancellationToken)
  {
    var result = new Dictionary<AssetReference, string>();
    try
    {
      foreach (var assetRefsBySource in assets.GroupBy(x => x.AssetSource))
      {
        // REMOTE (server) assets go through the query executor unless legacy offline assets are in
        // use. LOCAL assets are read from disk through the local definition loader, the offline copies
        // of server assets through the offline one.
        if (assetRefsBySource.Key is Cad.Assets.AssetSourceType.REMOTE && !_assetLibrarySourceState.UseLegacyOfflineAssets)
        {
          var toQuery = assetRefsBySource.Select(i => i.Id);
          var queryResult = await _assetQueryExecutor.QueryAsync(null, null, null, toQuery, cancellationToken).ConfigureAwait(false);
          foreach (var asset in await queryResult.GetAllDataAsync(cancellationToken).ConfigureAwait(false))
          {
            foreach (var variant in asset.Variants)
            {
              // Keys are built from each returned variant's Guid and the group's source, so they
              // follow the query result rather than the requested references.
              var aRef = new AssetReference
              {
                Id = variant.Guid,
                AssetSource = assetRefsBySource.Key
              };

              result[aRef] = _assetQueryExecutor.GetDisplayString(variant.Name);
            }
          }
        }
        else
        {
          // LOCAL uses the resolver's loader; any other source reaching here, including REMOTE
          // while legacy offline assets are in use, gets a new offline loader.
          var assetDefinitionLoader = assetRefsBySource.Key is Cad.Assets.AssetSourceType.LOCAL
            ? _assetComponentResolver.ResolveAssetDefinitionLoader(AssetSourceType.LOCAL) : _offlineAssetDefinitionLoaderFactory();
          foreach (var assetRef in assetRefsBySource)
          {
            var definition = await assetDefinitionLoader.GetDefinitionAsync(assetRef.Id, -1, cancellationToken).ConfigureAwait(false);
            // A repeated reference in the input overwrites its earlier entry.
            result[assetRef] = definition.Name;
          }
        }
      }
    }
    catch (Exception ex)
    {
      // One failure stops every remaining reference and group, not just the failing one.
      _logger.LogException(ex);
    }

    return result;
  }

  private readonly IAssetComponentResolver _assetComponentResolver;
  private readonly Func<FileSystemAssetDefinitionLoader> _offlineAssetDefinitionLoaderFactory;
  private readonly IAssetQueryExecutor _assetQueryExecutor;
  private readonly IAssetLibrarySourceState _assetLibrarySourceState;
  private readonly ILogger _logger;
}
