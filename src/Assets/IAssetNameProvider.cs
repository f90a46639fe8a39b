using Eltador.Cad.Assets;

namespace Eltador.Assets;

/// <summary>
///  Provides the asset names when required.
/// </summary>
public interface IAssetNameProvider
{
    /// <summary>
    ///  The purpose of this function is when we need to have the asset names stored directly and
    ///  may be required to be resolved from any asset library in case we dont find it on our local library.
    /// </summary>
    /// <param name="assets">assests.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task<Dictionary<AssetReference, string>> TryGetNamesAsync(IEnumerable<AssetReference> assets, CancellationToken cancellationToken);
}
