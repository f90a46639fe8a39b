using Eltador.Network;

namespace Eltador.UserAccounts;

/// <summary>
/// Builds one provider per environment; both share the same HTTP provider, token cache and logger.
/// </summary>
public class ChaosOAuthProviders
{
	/// <summary>
	/// Define constants for the provider.
	/// </summary>
	private const string ProductionChaosHost               = "https://ssooauth.vendor.example";
	private const string ProductionClientSecret            = "YOUR_PRODUCTION_CLIENT_SECRET";
	private const string ProductionAccountsSuccessUriBase  = "https://accounts.vendor.example/login/success/";
	
	private const string SandboxChaosHost                  = "https://dev.oauth.sso.vendor.example";
	private const string SandboxClientSecret               = "YOUR_SANDBOX_CLIENT_SECRET";
	private const string SandboxAccountsSuccessUriBase     = "https://dev.accounts.vendor.example/login/success/";

	public ChaosOAuthProvider Production { get; }

	public ChaosOAuthProvider Sandbox { get; }

	public ChaosOAuthProviders(
		IHttpProvider httpProvider,
		OAuthTokenCache oAuthTokenCache,
		ILogger logger)
	{
		// Each provider gets its own host, secret and success page, so tokens from one environment
		// are never requested from the other.
		Production = new ChaosOAuthProvider(
			ProductionChaosHost,
			ProductionClientSecret,
			ProductionAccountsSuccessUriBase,
			httpProvider,
			oAuthTokenCache,
			logger
		);

		Sandbox = new ChaosOAuthProvider(
			SandboxChaosHost,
			SandboxClientSecret,
			SandboxAccountsSuccessUriBase,
			httpProvider,
			oAuthTokenCache,
			logger
		);
	}
}
