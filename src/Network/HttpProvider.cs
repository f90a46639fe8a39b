/*
 * Forwards web requests to one HttpClient whose handler uses the proxy from the proxy provider.
 * Each ProxyChanged event builds a new client. A request that has already started keeps the client
 * it began on.
 */
namespace Eltador.Network;

/// <summary>
/// Sends requests through the proxy of the <see cref="IWebProxyProvider"/>; the client is built
/// anew when the proxy changes.
/// </summary>
public sealed class HttpProvider : IHttpProvider
{
    private readonly IWebProxyProvider _webProxyProvider;
    private HttpClient _client;

    public HttpProvider(IWebProxyProvider webProxyProvider)
    {
        _webProxyProvider = webProxyProvider;
        _client = CreateClient();
        // Reassigning the field makes only later calls use the new proxy settings.
        _webProxyProvider.ProxyChanged += (_, _) => _client = CreateClient();
    }

    public Task<HttpResponseMessage> GetAsync(Uri uri, CancellationToken cancellationToken = default) => _client.GetAsync(uri, cancellationToken);

    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken = default, HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead) =>
        _client.SendAsync(request, completionOption, cancellationToken);

    private HttpClient CreateClient()
    {
        var proxy = _webProxyProvider.GetProxy();
        // When the provider returns null, UseProxy is false, so requests go directly rather than
        // through any default proxy.
        return new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null });
    }
}
