using Eltador.Assets;

namespace Eltador.Renderer;

/// <summary>
/// Identifies a model made from an asset: variant, source and the customization (parametric options) applied.
/// </summary>
public record AssetModelKey(Guid VariantId, AssetSourceType Source, string? ParametricOptions)
{
    /// <summary>Compares variant and source only, so customized variants of one asset are equal.</summary>
    public static IEqualityComparer<AssetModelKey> UncustomizedEqualityComparer { get; } = new UncustomizedComparer();

    public static implicit operator AssetModelKey(SentAssetModel model) => new(model.VariantId, model.Source, model.Customizations);

    private sealed class UncustomizedComparer : IEqualityComparer<AssetModelKey>
    {
        public bool Equals(AssetModelKey? x, AssetModelKey? y) => x?.VariantId == y?.VariantId && x?.Source == y?.Source;

        public int GetHashCode(AssetModelKey key) => HashCode.Combine(key.VariantId, key.Source);
    }
}
