/*
 * Filters the index's definition heads in memory. A query condition left null or empty matches
 * every asset, and an asset must pass each condition that is set.
 */
namespace Eltador.Assets.Local;

/// <summary>
/// Answers asset queries from the definition heads of the local asset index: name search, category
/// and tags (all must match, ignoring case), with the hits per category and tag.
/// </summary>
public class LocalAssetDefinitionQueryProvider : IAssetDefinitionQueryProvider
{
    private readonly IAssetIndex _assetIndex;

    public LocalAssetDefinitionQueryProvider(LocalAssetIndex assetIndex)
    {
        _assetIndex = assetIndex;
    }

    public Task<AssetQueryResult> QueryAllAsync() => QueryAsync(AssetQuery.QueryAll);

    public async Task<AssetQueryResult> QueryAsync(AssetQuery query)
    {
        // A set search needs a name containing it, so a null name fails. An empty tag list passes
        // every asset, since All over no items is true.
        var hits = (await _assetIndex.GetQueryableDefinitionHeadsAsync().ConfigureAwait(false)).AsEnumerable()
            .Where(e => (string.IsNullOrEmpty(query.Search) || (e.Value.Name?.Contains(query.Search, StringComparison.CurrentCultureIgnoreCase) ?? false))
                && (query.CategoryName is null || string.Equals(query.CategoryName, e.Value.CategoryReference, StringComparison.OrdinalIgnoreCase))
                && (query.Tags is null || query.Tags.All(t => e.Value.Tags?.Contains(t, StringComparer.OrdinalIgnoreCase) ?? false)))
            .ToList();
        return new AssetQueryResult
        {
            ResultItems = hits.Select(h => new AssetRevisionTuple { Identifier = h.Key }).ToList(),
            TotalHits = hits.Count,
            CategoryHits = CountGroups(hits.Select(h => h.Value.CategoryReference)),
            TagHits = CountGroups(hits.SelectMany(h => h.Value.Tags ?? []))
        };
    }

    /// <summary>
    /// Nulls are dropped and names are grouped ignoring case under the first spelling met. For
    /// example, tags "Wood", "wood" and "Metal" give Wood 2 and Metal 1.
    /// </summary>
    private static IList<QueryHitGroup> CountGroups(IEnumerable<string?> names)
        => names.OfType<string>().GroupBy(n => n, StringComparer.OrdinalIgnoreCase)
            .Select(g => new QueryHitGroup { Name = g.Key, Count = g.Count() }).ToList();
}
