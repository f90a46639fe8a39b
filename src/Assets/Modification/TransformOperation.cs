/*
 * Immutable record that targets an existing entity by path and group id, and carries its new
 * transformation matrix and parametric option data.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.RendererAssetLibrary;
using Eltador.WorldExport;

namespace Eltador.Assets.Modification
{
    public record TransformOperation : IEntityPathOperation, IAssetOperation, ICustomizationOperation
    {
        public EntityPath EntityPath { get; init; }

        public ExportId GroupId { get; init; }

        public GlmSharp.dmat4 Transformation { get; init; }

        public string ParametricOptionsData { get; init; }
    }
}
