/*
 * Builds a new proxy from the project's proxy settings on each call, either the system proxy or
 * one made from the stored address, port and credentials. Saving the settings raises ProxyChanged
 * so that callers can request a fresh proxy.
 */
using Eltador.Network;
using System.Net;

namespace Eltador.EltadorSettings;

public class WebProxyProvider : IWebProxyProvider
{
    private readonly IProjectSettings _settings;

    public WebProxyProvider(IProjectSettings settings)
    {
        _settings = settings;
        _settings.Saved += (_, _) => ProxyChanged?.Invoke(this, EventArgs.Empty);
    }

    public IWebProxy GetProxy(Uri requestUri = null)
    {
        var webProxy = GenerateProxy();
        // A null result means the request should go out directly. Without a request URI, the proxy
        // is returned unchecked.
        if (requestUri != null && webProxy.IsBypassed(requestUri))
        {
            return null;
        }

        return webProxy;
    }

    private IWebProxy GenerateProxy()
    {
        if (_settings.WebProxySettings.UseSystemProxy)
        {
            return WebRequest.GetSystemWebProxy();
        }

        // A stored port outside the valid port range (a negative one) makes the
        // WebProxy constructor throw.
        return new WebProxy(_settings.WebProxySettings.Url, _settings.WebProxySettings.Port)
            {
                Credentials = new NetworkCredential(_settings.WebProxySettings.Username, _settings.WebProxySettings.Password)
            };
    }
    
    public event EventHandler ProxyChanged;
}
