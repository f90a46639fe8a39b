/*
 * Immutable record naming an existing entity to remove, by its entity path and group id.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.WorldExport;

namespace Eltador.Assets.Modification
{
    public record DeleteOperation : IEntityPathOperation, IAssetOperation
    {
        public EntityPath EntityPath { get; init; }

        public ExportId GroupId { get; init; }
    }
}
