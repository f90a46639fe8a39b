/*
 * Immutable record describing a new asset to place: its definition, its source, its placement
 * matrix and its parametric option data.
 */
using Eltador.RendererAssetLibrary;

namespace Eltador.Assets.Modification
{
    public record CreateOperation : ICustomizationOperation, IAssetOperation
    {
        public AssetDefinition Definition { get; init; }

        public AssetSourceType Source { get; init; }

        public GlmSharp.dmat4 Transformation { get; init; }

        public string ParametricOptionsData { get; init; }
    }
}
