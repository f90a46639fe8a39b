using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

/// <summary>
/// The tree of an exported world.
/// </summary>
public interface IModifiableWorldTree
{
    ExportedModelInstance Root { get; }
}
