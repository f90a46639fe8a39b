using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldTransfer;

/// <summary>
/// An exported material got its renderer id.
/// </summary>
public class MaterialAddedEventArgs(ExportId materialId, int eltadorId) : EventArgs
{
    public ExportId MaterialId { get; } = materialId;
    public int EltadorId { get; } = eltadorId;
}
