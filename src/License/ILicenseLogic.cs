/*
 * Declares license queries: a proxy connection test against the license server, plus flags for the
 * license kind and feature availability, with change notification.
 */
using System.ComponentModel;

namespace Eltador.License;

public enum ConnectionTestState
{
    Ok,
    Error
}

public interface ILicenseServerConnectionTester
{
    /// <summary>
    /// The token defaults to none, so callers may omit cancellation.
    /// </summary>
    Task<ConnectionTestResult> PingWithProxyAsync(WebProxySettings proxySettings, CancellationToken cancellationToken = default);
}

public interface ILicenseLogic : INotifyPropertyChanged
{
    bool IsCommercial { get; }
    bool IsTrial { get; }
    bool IsBuyEltadorButtonVisible { get; }
    bool IsFeatureExeExportAvailable { get; }
    bool IsFeatureAiEnhancerAvailable { get; }
    bool IsFeatureVerasAvailable { get; }

    bool IsFeatureScreenshotAvailable { get; }
    bool IsFeatureVideoAvailable { get; }
    bool IsFeaturePanoramaAvailable { get; }
    bool IsFeatureWebStandaloneAvailable { get; }
}
