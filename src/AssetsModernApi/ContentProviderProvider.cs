/*
 * Holds a snapshot of the service's content providers taken by CacheContentProviderIconUrisAsync.
 * Until that runs the list is empty, and every lookup finds nothing.
 */
using Eltador.AssetDeployment2;

namespace Eltador.AssetsModernApi;

/// <summary>
/// Keeps the logo addresses of the web service's content providers, by provider id and legacy id.
/// </summary>
public class ContentProviderProvider : IContentProviderProvider
{
    private readonly AssetDeploymentService _service;
    private IReadOnlyList<(Guid Guid, int LegacyId, Uri? Icon)> _providers = [];

    public ContentProviderProvider(AssetDeploymentService service)
    {
        _service = service;
    }

    public Task<Guid[]> CacheContentProviderIconUrisAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        _providers = _service.ContentProviders.ToList();
        return Task.FromResult(_providers.Select(p => p.Guid).ToArray());
    }

    /// <summary>
    /// No match yields the default tuple, whose Icon is null, so null is returned; the Guid lookup
    /// below behaves the same way.
    /// </summary>
    public Uri GetProviderIconUri(int legacyProviderId) => _providers.FirstOrDefault(p => p.LegacyId == legacyProviderId).Icon!;

    public Uri GetProviderIconUri(Guid providerId) => _providers.FirstOrDefault(p => p.Guid == providerId).Icon!;
}
