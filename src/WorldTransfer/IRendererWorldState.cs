using System.Collections.Generic;
using Eltador.Cad.ExportedWorld;
using Eltador.Renderer;
using Eltador.WorldExport;

namespace Eltador.WorldTransfer
{
    /// <summary>
    /// Read-only view of what has been sent, used to map renderer instance ids back to CAD entity
    /// paths.
    /// </summary>
    public interface IRendererWorldState
    {
        /// <summary>
        /// Known instances that have been sent to renderer. Should be only read access and may only be changed in synchronized way.
        /// </summary>
        IReadOnlyDictionary<EntityPath, SentModelInstance> Instances { get; }

        /// <summary>
        /// Reverse lookup of Instances, so a renderer-side pick or event can be resolved to the CAD
        /// entity.
        /// </summary>
        IReadOnlyDictionary<RendererInstanceId, EntityPath> RendererIdPathLookup { get; }
        IReadOnlyDictionary<EntityPath, ExportId> EntityPathGroupMembershipIds { get; }
    }
}
