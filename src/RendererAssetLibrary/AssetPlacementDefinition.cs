using System;
using System.Collections.Generic;
using System.Numerics;
using Eltador.Assets;
using Eltador.FileFormats;
using Eltador.Renderer;
using Eltador.RendererApi.DataModel;
using GlmSharp;
using Vec2 = GlmSharp.vec2;
using Vec3 = GlmSharp.vec3;
using Vec4 = GlmSharp.vec4;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// A wrapper around a .NET Renderer asset definition to make it more suitable for use in
/// the VS plugin.
/// </summary>
public record AssetPlacementDefinition
{
    public AssetSourceType Source { get; init; }

    public Guid AssetId { get; init; }

    public Guid VariantId { get; init; }

    public string Name { get; internal init; }

    public string? Customizations { get; init; }

    public AssetOutline Outline { get; init; }

    public AssetPlacementDefinition(AssetSourceType sourceType, Guid assetId, Guid variantId, string name, AssetOutline outline, string? customizations = null)
    {
        Source = sourceType;
        AssetId = assetId;
        VariantId = variantId;
        Name = name;
        Customizations = customizations;
        Outline = outline;
    }

    /// <summary>
    /// Converts to a C++-compatible placeholder definition.
    /// </summary>
    /// <returns>The converted placeholder.</returns>
    public PlaceholderData ToPlaceholderData()
    {
        // Builds one placeholder per call from the outline.
        var placeholderData = new PlaceholderData();

        // Triangle indices refer into this vertex list in outline order.
        placeholderData.Vertices.AddRange(Outline.Points);
        // Counts indices, not triangles: an outline of two triangles gives 6.
        placeholderData.NumIndices = Outline.TriangleIndices.Length;
        var indexCollector = new IndexCollector(-1, -1);
        // A single collector carries every triangle index of the outline.
        indexCollector.Indices.AddRange(Outline.TriangleIndices);
        placeholderData.IndexCollectors.Add(indexCollector);

        return placeholderData;
    }

    /// <summary>
    /// Only variant, source and customizations form the key. Definitions differing in AssetId, Name
    /// or Outline map to the same key.
    /// </summary>
    public static explicit operator AssetModelKey(AssetPlacementDefinition definition)
    {
        return new AssetModelKey(definition.VariantId, definition.Source, definition.Customizations);
    }
}

/// <summary>
/// Event arguments that contain information about an asset placement definition
/// for a specific instance of a renderer.
/// </summary>
public class AssetPlacementDefinitionEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the source entity that holds the asset.
    /// </summary>
    public RendererInstanceId SourceEntity { get; init; }

    /// <summary>
    /// Gets or sets the asset definition that is relevant to the event.
    /// </summary>
    public AssetPlacementDefinition Definition { get; init; }
}
