/*
 * Abstracts the module's HTTP calls, so callers neither build clients nor deal with proxies
 * themselves.
 */
namespace Eltador.Network;

/// <summary>
/// Sends the module's web requests.
/// </summary>
public interface IHttpProvider
{
    Task<HttpResponseMessage> GetAsync(Uri uri, CancellationToken cancellationToken = default);

    Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead);
}
