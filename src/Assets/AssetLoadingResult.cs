/*
 * Holds which asset ids loaded and which failed. The constructor copies both sequences into
 * arrays, so later changes to the inputs don't show here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Assets;

public class AssetLoadingResult
{
  public static AssetLoadingResult Empty { get; } = new([], []);

  public IReadOnlyCollection<Guid> LoadedAssetIds { get; }

  public IReadOnlyCollection<Guid> FailedAssetIds { get; }

  public AssetLoadingResult(IEnumerable<Guid> loadedAssetIds, IEnumerable<Guid> failedAssetIds)
  {
    LoadedAssetIds = loadedAssetIds.ToArray();
    FailedAssetIds = failedAssetIds.ToArray();
  }
}
