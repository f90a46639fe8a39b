/*
 * Pairs a distribution result with the placement definitions and placeholder models it produced.
 */
using System.Collections.Generic;
using Eltador.RendererApi;

namespace Eltador.RendererAssetLibrary;

public record MultiAssetPlacementData(AssetDistributionResult DistributionResult, IEnumerable<(AssetPlacementDefinition assetPlacement, PlaceholderModel model)> AssetPlacementData);
