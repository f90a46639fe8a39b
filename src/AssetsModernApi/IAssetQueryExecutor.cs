using System.Globalization;
using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.AssetDeployment2.Dto.Variants;
using Eltador.Localization.Dto;
using AssetQueryResult = Eltador.IPagedQueryResult<Eltador.AssetDeployment2.Dto.Assets.AssetResponse>;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Describes an object that can execute asset searches with the Eltador Web API.
/// </summary>
public interface IAssetQueryExecutor : ICategoryQueryExecutor
{
    /// <summary>
    /// Gets the language that is currently used for receiving human-readable result data.
    /// </summary>
    CultureInfo QueryLanguage { get; }

    /// <summary>
    /// Queries assets using multiple filters merged from specified parameters.
    /// </summary>
    /// <param name="searchTerms">The search term to be matched against the asset names and descriptions.</param>
    /// <param name="category">The category to search in. A value of <c>null</c> or <see cref="Guid.Empty">empty Guid</see> means ignoring the category.</param>
    /// <param name="tags">The tags to filter assets by. An empty collection means ignoring the tags.</param>
    /// <param name="variantIds">Variants to filter asset by.</param>
    /// <param name="cancellationToken">The cancellation token to cancel async operation.</param>
    /// <returns>A task that can be awaited to receive an <see cref="IPagedQueryResult{AssetResponse}"/> containing the results of the query.</returns>
    Task<AssetQueryResult> QueryAsync(string searchTerms, Guid? category, IEnumerable<Guid> tags, IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the Eltador Asset Library for assets which don't belong to any specified <paramref name="variantIds"/>.
    /// This method is typically used for finding all assets which could not be locally resolved from some <see cref="Cad.Assets.AssetReference"/> data
    /// received from a third-party source.
    /// </summary>
    /// <param name="variantIds">Variants to filter asset by.</param>
    /// <param name="cancellationToken">The cancellation token to cancel async operation.</param>
    /// <returns>A task that can be awaited to receive an <see cref="IPagedQueryResult{AssetResponse}"/> containing the results of the query.</returns>
    Task<AssetQueryResult> QueryParentAssetsAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries all assets available for the current licence.
    /// </summary>
    /// <returns>A task that can be awaited to receive an <see cref="IPagedQueryResult{AssetResponse}"/> containing the results of the query.</returns>
    Task<AssetQueryResult> QueryAllAssetsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries all matching variant ids available for the current license.
    /// </summary>
    /// <returns>An (unordered) collection of variant ids.</returns>
    Task<ICollection<Guid>> QueryAllVariantIdsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the complete set of <see cref="RenderAssetResponse">render data</see> for a set of assets using their public variant IDs.
    /// </summary>
    /// <param name="variantIds">
    /// Each variant id needs to be unique and well known,
    /// for example by querying <see cref="QueryAllVariantIdsAsync"/>
    /// or through <see cref="AssetData.VariantId">asset profiles</see>.
    /// </param>
    /// <param name="cancellationToken">Cancellation token for the async API request.</param>
    Task<ICollection<RenderAssetResponse>> QueryRendererDataAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the list of asset tags by a collection of tag ids.
    /// </summary>
    /// <param name="tagIds">The list of identifiers; <c>null</c> for all tags.</param>
    /// <param name="cancellationToken">Cancellation token for the async API request.</param>
    /// <returns>A task that can be awaited to receive the matching tags.</returns>
    Task<ICollection<AssetTag>> QueryTagsAsync(IEnumerable<Guid>? tagIds = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a <see cref="Localized{String}"/> reference about an API entity and returns its best user-facing display value.
    /// How that value resolved is subject to change.
    /// </summary>
    /// <param name="localizedString">A reference to the API result data.</param>
    /// <returns>The best availavble display string for some API result data.</returns>
    string GetDisplayString(Localized<string> localizedString);
}
