// Stand-in for the CAD host API (Eltador.Cad.FlatWorld): a world as a flat list of instances, its handles, snapshots and deltas.
using Eltador.Cad.ExportedWorld;
using World = Eltador.Cad.ExportedWorld.ExportedWorld;

namespace Eltador.Cad.FlatWorld
{
    /// <summary>One instance; a ParentId without a value makes it a child of the root.</summary>
    public sealed record FlatWorldEntity(ExportId Id, ExportId ParentId, ExportId MaterialId);

    public sealed record FlatWorldSnapshot(FlatWorldEntity[] Entities, IReadOnlyDictionary<ExportId, WorldGraphMaterial> Materials);

    /// <summary>From one world to another: instances and materials added or changed, and the ids removed.</summary>
    public sealed record FlatWorldDelta(
        FlatWorldEntity[] SetEntities,
        ExportId[] RemovedEntities,
        IReadOnlyDictionary<ExportId, WorldGraphMaterial> SetMaterials,
        ExportId[] RemovedMaterials);

    /// <summary>A world as the host exported it.</summary>
    public interface IFlatWorldHandle
    {
        /// <summary>The candidate best to send this world as a delta from, or null if none fits.</summary>
        Task<IFlatWorldHandle?> PickBestMatchAsync(IEnumerable<IFlatWorldHandle> candidates);

        Task<FlatWorldSnapshot> GetWorldSnapshotAsync();

        /// <summary>The changes from the world of <paramref name="from"/> to this one.</summary>
        Task<FlatWorldDelta> GetWorldDeltaFromAsync(IFlatWorldHandle from);
    }

    public static class FlatWorldConverterToExportedWorld
    {
        public static World CreateWorld(FlatWorldSnapshot snapshot) => new(Build(snapshot.Entities), new(snapshot.Materials));

        /// <summary>A new world: the given one, which stays as it is, with the delta applied.</summary>
        public static World CreateWorld(World world, FlatWorldDelta delta)
        {
            var entities = Flatten(world.Geometry).Where(e => !delta.RemovedEntities.Contains(e.Id)).ToList();
            foreach (var entity in delta.SetEntities)
            {
                var index = entities.FindIndex(e => e.Id == entity.Id);
                if (index < 0)
                    entities.Add(entity);
                else
                    entities[index] = entity;
            }

            var materials = new Dictionary<ExportId, WorldGraphMaterial>(world.Materials);
            foreach (var id in delta.RemovedMaterials)
                materials.Remove(id);
            foreach (var (id, material) in delta.SetMaterials)
                materials[id] = material;
            return new(Build(entities), materials);
        }

        private static ExportedModelInstance Build(IEnumerable<FlatWorldEntity> entities)
        {
            var byParent = entities.ToLookup(e => e.ParentId);
            ExportedModelInstance Node(ExportId id, ExportId materialId) =>
                new() { Id = id, MaterialId = materialId, Children = byParent[id].Select(e => Node(e.Id, e.MaterialId)).ToList() };
            return Node(default, default);
        }

        private static IEnumerable<FlatWorldEntity> Flatten(ExportedModelInstance parent) =>
            parent.Children.SelectMany(c => Flatten(c).Prepend(new FlatWorldEntity(c.Id, parent.Id, c.MaterialId)));
    }
}
