// Stand-in for the CAD host API (Eltador.Cad.ExportedWorld): ids, entity paths, the instance tree and the materials of an exported world.
namespace Eltador.Cad.ExportedWorld
{
    /// <summary>
    /// Id of an exported instance or material, equal when the keys are equal. default has no value;
    /// NoMaterial and UseParentMaterial are two more ids without a value.
    /// </summary>
    public readonly struct ExportId : IEquatable<ExportId>
    {
        private readonly object? _key;
        private readonly byte _kind;

        public ExportId(object key) => _key = key;

        private ExportId(byte kind) => _kind = kind;

        public static ExportId NoMaterial { get; } = new((byte)1);
        public static ExportId UseParentMaterial { get; } = new((byte)2);

        public bool HasValue => _key != null;

        public bool Equals(ExportId other) => _kind == other._kind && Equals(_key, other._key);
        public override bool Equals(object? obj) => obj is ExportId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(_kind, _key);
        public static bool operator ==(ExportId left, ExportId right) => left.Equals(right);
        public static bool operator !=(ExportId left, ExportId right) => !left.Equals(right);
    }

    /// <summary>The ids of the instances from the root down to an entity; equal when the ids are.</summary>
    public sealed record EntityPath(params ExportId[] Ids)
    {
        public bool Equals(EntityPath? other) => other is not null && Ids.SequenceEqual(other.Ids);
        public override int GetHashCode() => Ids.Aggregate(0, HashCode.Combine);
    }

    /// <summary>An instance of the exported tree; the root has no id.</summary>
    public sealed class ExportedModelInstance
    {
        public ExportId Id { get; init; }

        /// <summary>A key of ExportedWorld.Materials, UseParentMaterial, NoMaterial, or default for the default material.</summary>
        public ExportId MaterialId { get; init; }

        public List<ExportedModelInstance> Children { get; init; } = [];
    }

    public sealed record WorldGraphMaterial(string Name);

    /// <summary>A material as the renderer takes it, with the texture file it uses, if any.</summary>
    public sealed record ExportedMaterial(string? Name, Eltador.RendererApi.MaterialParameter Material, Eltador.RendererApi.TextureParams Texture, string? TextureFile);

    public sealed class ExportedWorld(ExportedModelInstance geometry, Dictionary<ExportId, WorldGraphMaterial> materials)
    {
        public ExportedModelInstance Geometry { get; } = geometry;
        public Dictionary<ExportId, WorldGraphMaterial> Materials { get; } = materials;
    }
}
