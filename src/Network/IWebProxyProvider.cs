using System.Net;

namespace Eltador.Network;

public interface IWebProxyProvider
{
    /// <summary>
    /// The proxy for the request, or null when the request goes directly.
    /// </summary>
    IWebProxy? GetProxy(Uri? requestUri = null);

    event EventHandler ProxyChanged;
}
