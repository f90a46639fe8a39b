namespace Eltador.AssetsModernApi;

/// <summary>
/// Describes objects that can perform category searches using the Eltador Web API.
/// </summary>
public interface ICategoryQueryExecutor
{
    /// <summary>
    /// Queries the list of categories by a collection of category ids.
    /// </summary>
    /// <param name="categoryIds">The category identifiers; <c>null</c> for all categories.</param>
    /// <param name="cancellationToken">Cancellation token for the async API request.</param>
    Task<ICollection<AssetCategory>> QueryCategoriesAsync(IEnumerable<Guid>? categoryIds = null, CancellationToken cancellationToken = default);
}
