using Eltador.Assets;

namespace Eltador.Renderer;

/// <summary>
/// A sent model made from an asset: which variant, with which customizations, from which source.
/// </summary>
public class SentAssetModel : SentModel
{
    public Guid VariantId { get; set; }
    public string? Customizations { get; set; }
    public AssetSourceType Source { get; set; }
}
