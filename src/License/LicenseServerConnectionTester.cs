/*
 * Checks whether the license server is reachable through a given proxy configuration by pinging it
 * and mapping the reply to a ConnectionTestResult. Any exception is logged and reported as an
 * Error result carrying its full message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using Eltador.Network;

namespace Eltador.License;

public class LicenseServerConnectionTester : ILicenseServerConnectionTester {
    private readonly IWebServiceEndpoint _webServiceEndpoint;
    private readonly IApplicationDirectories _applicationDirectories;
    private readonly ILogger _logger;

    public LicenseServerConnectionTester(IWebServiceEndpoint webServiceEndpoint, IApplicationDirectories applicationDirectories, ILogger logger) {
        _webServiceEndpoint = webServiceEndpoint;
        _applicationDirectories = applicationDirectories;
        _logger = logger;
    }

    /// <summary>
    /// Wraps proxy settings in an XmlProjectSettings so they can feed WebProxyProvider. Only
    /// WebProxySettings is filled; the base receives null for its other arguments.
    /// </summary>
    private class WebProxySettingsWrapper : XmlProjectSettings {
        public WebProxySettingsWrapper(WebProxySettings webProxySettings, IApplicationDirectories directories) : base(null, directories, null) {
            WebProxySettings = webProxySettings;
        }
    }

    public async Task<ConnectionTestResult> PingWithProxyAsync(WebProxySettings proxySettings, CancellationToken cancellationToken = default) {
        try {
            // A new client is built per call with the given proxy settings. The ping waits at most
            // four seconds and receives the caller's token.
            string result = await new Client.LicenseClient(new HttpProvider(new EltadorSettings.WebProxyProvider(new WebProxySettingsWrapper(proxySettings, _applicationDirectories))), _webServiceEndpoint).PingAsync(TimeSpan.FromSeconds(4), cancellationToken);
            _logger.LogInformation($"Proxy check returned '{result}'");
            // Only the exact reply "OK" counts as success. Any other text is Failed and kept as
            // the message.
            return new(result == "OK" ? ConnectionTestState.Success : ConnectionTestState.Failed, result);
        } catch (Exception ex) {
            _logger.LogException(ex);
            return new(ConnectionTestState.Error, ex.GetFullMessage());
        }
    }
}
