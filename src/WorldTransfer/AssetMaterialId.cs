/*
 * A value key naming one material of an asset by asset id, source, name and optional customization
 * data. Equals, both operators and GetHashCode all compare the same four members, so equal keys
 * always share a hash.
 */
using System;
using System.Collections.Generic;
using Eltador.Assets.Customization;
using Eltador.Cad.Assets;

namespace Eltador.WorldTransfer;

public readonly struct AssetMaterialId : IEquatable<AssetMaterialId>
{
    public Guid AssetId { get; init; }
    public AssetSourceType Source { get; init; }
    public string Name { get; init; }
    public IMaterialCustomizationData CustomizationData { get; init; }
    
    public override bool Equals(object? obj)
    {
        return obj is AssetMaterialId other && this == other;
    }

    public bool Equals(AssetMaterialId other)
    {
        return this == other;
    }

    public override int GetHashCode()
    {
        // Each step multiplies the running hash by 397 and XORs in the next member; a null Name or
        // CustomizationData adds 0, matching the null-tolerant comparison in the == operator.
        return ((AssetId.GetHashCode() * 397 ^ (int)Source) * 397 ^ (Name != null ? Name.GetHashCode() : 0)) * 397 ^ (CustomizationData != null ? CustomizationData.GetHashCode() : 0);
    }

    public static bool operator ==(AssetMaterialId left, AssetMaterialId right)
    {
        return left.AssetId.Equals(right.AssetId)
               && left.Source == right.Source
               && left.Name == right.Name
               && EqualityComparer<IMaterialCustomizationData>.Default.Equals(left.CustomizationData, right.CustomizationData);
    }

    public static bool operator !=(AssetMaterialId left, AssetMaterialId right)
    {
        return !(left == right);
    }
}
