/*
 * Turns searches into AssetSearchRequest objects in the active language and sends them to the
 * asset service. It returns a paged result whose first page is already fetched. The query for all
 * assets is memoised as a task, so later callers share one request until Invalidate clears it.
 * Tags and categories come from lists the service already holds and are filtered locally.
 */
using System.Globalization;
using Eltador.AssetDeployment2;
using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.EltadorSettings.Localization;
using Eltador.Localization.Dto;
using Eltador.WebServices;
using AssetQueryResult = Eltador.IPagedQueryResult<Eltador.AssetDeployment2.Dto.Assets.AssetResponse>;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Runs asset, category and tag queries against the asset web service in the active language, paged as
/// the service answers. The result of the query for all assets is kept in memory until invalidated.
/// </summary>
public class AssetQueryExecutor : IAssetQueryExecutor, IOfflineAssetMemoryCache
{
    private readonly AssetDeploymentService _service;
    private readonly ILanguagesProvider _languagesProvider;
    /// <summary>
    /// Shared task of the unfiltered query; null means the next QueryAllAssetsAsync call starts a
    /// new one.
    /// </summary>
    private Task<AssetQueryResult>? _allAssets;

    public AssetQueryExecutor(AssetDeploymentService service, ILanguagesProvider languagesProvider)
    {
        _service = service;
        _languagesProvider = languagesProvider;
    }

    public CultureInfo QueryLanguage => _languagesProvider.ActiveLanguage;

    public Task<AssetQueryResult> QueryAsync(string searchTerms, Guid? category, IEnumerable<Guid> tags, IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        => QueryPagedAsync(new AssetSearchRequest(searchTerms, category, tags?.ToArray(), variantIds?.ToArray(), QueryLanguage), cancellationToken);

    /// <summary>
    /// Only the variant filter is set; search, category and tags stay null.
    /// </summary>
    public Task<AssetQueryResult> QueryParentAssetsAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        => QueryAsync(null!, null, null!, variantIds, cancellationToken);

    public Task<AssetQueryResult> QueryAllAssetsAsync(CancellationToken cancellationToken = default)
    {
        var task = _allAssets ??= QueryAsync(null!, null, null!, null!, cancellationToken);
        // A task already failed or cancelled at this point still goes back to this caller but is
        // not kept, so the next call queries again.
        if (task.IsFaulted || task.IsCanceled) _allAssets = null;
        return task;
    }

    public void Invalidate() => _allAssets = null;

    public async Task<ICollection<Guid>> QueryAllVariantIdsAsync(CancellationToken cancellationToken = default)
    {
        var assets = await (await QueryAllAssetsAsync(cancellationToken).ConfigureAwait(false)).GetAllDataAsync(cancellationToken).ConfigureAwait(false);
        // Reads all pages; the hash set collapses variant ids that repeat across assets.
        return assets.SelectMany(a => a.Variants).Select(v => v.Guid).ToHashSet();
    }

    public async Task<ICollection<RenderAssetResponse>> QueryRendererDataAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
    {
        var ids = variantIds.ToHashSet();
        var assets = await (await QueryAsync(null!, null, null!, ids, cancellationToken).ConfigureAwait(false)).GetAllDataAsync(cancellationToken).ConfigureAwait(false);
        // The service answers with whole assets, which can hold variants not asked for, so
        // variants are checked again against the set. Each matching variant gives one response
        // carrying its asset's id, editing revision and package address.
        return assets.SelectMany(a => a.Variants.Where(v => ids.Contains(v.Guid))
            .Select(v => new RenderAssetResponse(a.Guid, v.Guid, a.EditingRevision, a.PackageUrl))).ToList();
    }

    /// <summary>
    /// A null id list keeps every tag; the category query below works the same way.
    /// </summary>
    public Task<ICollection<AssetTag>> QueryTagsAsync(IEnumerable<Guid>? tagIds = null, CancellationToken cancellationToken = default)
        => Task.FromResult<ICollection<AssetTag>>(_service.Tags.Where(t => tagIds?.Contains(t.Guid) ?? true).ToList());

    public Task<ICollection<AssetCategory>> QueryCategoriesAsync(IEnumerable<Guid>? categoryIds = null, CancellationToken cancellationToken = default)
        => Task.FromResult<ICollection<AssetCategory>>(_service.Categories.Where(c => categoryIds?.Contains(c.Guid) ?? true).ToList());

    /// <summary>
    /// Tried in order: the language indexer of a LocalizedString, then an entry keyed by the
    /// culture name such as "de-DE", then the first value, then an empty string.
    /// </summary>
    public string GetDisplayString(Localized<string> localizedString)
        => localizedString is LocalizedString text ? text[QueryLanguage]
            : localizedString.TryGetValue(QueryLanguage.Name, out var value) ? value : localizedString.Values.FirstOrDefault() ?? string.Empty;

    private async Task<AssetQueryResult> QueryPagedAsync(AssetSearchRequest request, CancellationToken cancellationToken)
    {
        var firstPage = await _service.QueryAssetsAsync(request, new PageOptions { PageSize = _service.PageSize }, cancellationToken).ConfigureAwait(false);
        // The first page is requested with the service's own page size and handed to the result
        // together with the request and the service's query method.
        return new PagedQueryResult<AssetSearchRequest, PaginationResult<AssetResponse>, AssetResponse>(_service.QueryAssetsAsync, request, firstPage);
    }
}
