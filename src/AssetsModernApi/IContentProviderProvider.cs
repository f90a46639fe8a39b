namespace Eltador.AssetsModernApi;

/// <summary>
/// Provides system-level caching and optimised pick-and-mix storage of third-party Content Provider data.
/// </summary>
public interface IContentProviderProvider
{
    /// <summary>
    /// Downloads all content provider logos available by the current Eltador licence to the backend cache.
    /// </summary>
    /// <returns>All content provider identifiers that are present in the cache asynchoronously after the method finished.</returns>
    Task<Guid[]> CacheContentProviderIconUrisAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Use provider URIs previously downloaded via <see cref="CacheContentProviderIconUrisAsync"/> to find
    /// a specific URI synchronously.
    /// </summary>
    /// <returns>The <see cref="Uri"/> to an offline content provider's logo, or <see langword="null"/> when none could be found.</returns>
    Uri GetProviderIconUri(int legacyProviderId);

    /// <summary>
    /// Use provider URIs previously downloaded via <see cref="CacheContentProviderIconUrisAsync"/> to find
    /// a specific URI synchronously.
    /// </summary>
    /// <returns>The <see cref="Uri"/> to an offline content provider's logo, or <see langword="null"/> when none could be found.</returns>
    Uri GetProviderIconUri(Guid providerId);
}
