/*
 * Pairs an exported world's geometry tree with its materials keyed by export ID; both are held by
 * reference exactly as passed in.
 */
using Eltador.Cad.ExportedWorld;
using System.Collections.Generic;

namespace Eltador.WorldExport;

public class WorldInfo
{
    public WorldInfo(
        IModifiableWorldTree world,
        Dictionary<ExportId, WorldGraphMaterial> materials)
    {
        World = world;
        Materials = materials;
    }

    public IModifiableWorldTree World { get; }
    public Dictionary<ExportId, WorldGraphMaterial> Materials { get; }
}
