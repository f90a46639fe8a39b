using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public class ModifiableWorldTree : IModifiableWorldTree
{
    public ModifiableWorldTree(ExportedModelInstance geometry)
    {
        Root = geometry;
    }

    public ExportedModelInstance Root { get; }
}
