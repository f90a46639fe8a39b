/*
 * Identifies a submesh by the variant's Guid, a mesh index and a submesh index, with value
 * equality over all three.
 */
using System;

namespace Eltador.Renderer;

/// <summary>Struct to identify a submesh belonging to a variant mesh.</summary>
public struct VariantSubmeshId
{
    public Guid Variant { get; }
    public int Mesh { get; }
    public int Submesh { get; }

    public VariantSubmeshId(Guid variant, int mesh, int submesh)
    {
        Variant = variant;
        Mesh = mesh;
        Submesh = submesh;
    }

    /// <summary>
    /// Prints from the innermost part outward: submesh, then mesh, then variant.
    /// </summary>
    public override string ToString() => $"{Submesh} <- {Mesh} <- {Variant}";

    public override bool Equals(object obj) =>
        obj is VariantSubmeshId other &&
        other.Variant == Variant &&
        other.Mesh == Mesh &&
        other.Submesh == Submesh;

    /// <summary>
    /// XOR of the parts, so (mesh 1, submesh 2) and (mesh 2, submesh 1) get the same hash while
    /// Equals still tells them apart.
    /// </summary>
    public override int GetHashCode() => Variant.GetHashCode() ^ Mesh ^ Submesh;

    public static bool operator ==(VariantSubmeshId left, VariantSubmeshId right) => left.Equals(right);
    public static bool operator !=(VariantSubmeshId left, VariantSubmeshId right) => !(left == right);
}
