/*
 * Maps exported material IDs to integer IDs, offering lookup, removal, clearing, an addition event
 * and sending default materials through a world API.
 */
using System;
using Eltador.Cad.ExportedWorld;
using Eltador.RendererApi;

namespace Eltador.WorldTransfer
{
    public interface IEltadorMaterialCollection
    {
        event EventHandler<MaterialAddedEventArgs> MaterialAdded;
        int GetId(ExportId materialId);
        bool HasId(ExportId materialId, out int eltadorId);
        bool RemoveId(ExportId materialId, out int eltadorId);
        void SendDefaultMaterials(IEltadorWorldApi worldApi);
        void Clear();
    }
}
