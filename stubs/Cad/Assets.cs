// Stand-in for the CAD host API (Eltador.Cad.Assets): references to library assets placed in a document.
namespace Eltador.Cad.Assets
{
    /// <summary>Where an asset comes from; REMOTE and LOCAL have the values of the module's Eltador.Assets.AssetSourceType.</summary>
    public enum AssetSourceType
    {
        REMOTE = 0,
        LOCAL = 1,
        Category = 2
    }

    public record AssetReference
    {
        public Guid Id { get; set; }
        public AssetSourceType AssetSource { get; set; }
    }
}
