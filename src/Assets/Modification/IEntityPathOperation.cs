using Eltador.Cad.ExportedWorld;
using Eltador.WorldExport;

namespace Eltador.Assets.Modification;

/// <summary>
/// Describes asset operations that target an entity by its path.
/// </summary>
public interface IEntityPathOperation : IAssetOperation
{
    /// <summary>
    /// Gets the path of the targeted entity.
    /// </summary>
    EntityPath EntityPath { get; }

    /// <summary>
    /// Gets the identifier of the group the entity belongs to.
    /// </summary>
    ExportId GroupId { get; }
}
