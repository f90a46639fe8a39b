using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.EltadorSettings.Localization;

namespace Eltador.AssetsModernApi;

/// <summary>
/// An asset library held in memory: the assets with their query groups, the folder they were read from
/// (if any) and the languages to show them in.
/// </summary>
public sealed class LocalAssetSource
{
    public IReadOnlyList<AssetResponse> Assets { get; }
    public ICollection<AssetCategory> Categories { get; }
    public ICollection<AssetTag> Tags { get; }
    public string? Location { get; }
    public ILanguagesProvider LanguagesProvider { get; }

    public LocalAssetSource(IEnumerable<AssetResponse> assets, ILanguagesProvider languagesProvider)
        : this(assets.ToArray(), [], [], null, languagesProvider)
    {
    }

    public LocalAssetSource(AssetResponse[] assets, ICollection<AssetCategory> categories, ICollection<AssetTag> tags, string? location, ILanguagesProvider languagesProvider)
    {
        Assets = assets;
        Categories = categories;
        Tags = tags;
        Location = location;
        LanguagesProvider = languagesProvider;
    }
}
