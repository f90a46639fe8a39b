/*
 * Builds the production and sandbox OAuth providers from one set of server settings, defaulting to
 * the built-in hosts, secrets and success pages.
 */
using Eltador.Network;

namespace Eltador.UserAccounts;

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

	/// <summary>
	/// Each environment's host, client secret and success page; the loading program may register other ones.
	/// </summary>
	public record Servers(
		string ProductionHost = ProductionChaosHost, string ProductionSecret = ProductionClientSecret, string ProductionSuccessUri = ProductionAccountsSuccessUriBase,
		string SandboxHost = SandboxChaosHost, string SandboxSecret = SandboxClientSecret, string SandboxSuccessUri = SandboxAccountsSuccessUriBase);

	public ChaosOAuthProvider Production { get; }

	public ChaosOAuthProvider Sandbox { get; }

	public ChaosOAuthProviders(
		IHttpProvider httpProvider,
		OAuthTokenCache oAuthTokenCache,
		ILogger logger,
		Servers? servers = null)
	{
		// Without settings all defaults apply; a Servers record built with only some named
		// arguments keeps the defaults for the rest.
		servers ??= new Servers();
		// Both providers share the same HTTP provider, token cache and logger. They differ only in
		// host, secret and success page.
		Production = new ChaosOAuthProvider(
			servers.ProductionHost,
			servers.ProductionSecret,
			servers.ProductionSuccessUri,
			httpProvider,
			oAuthTokenCache,
			logger
		);

		Sandbox = new ChaosOAuthProvider(
			servers.SandboxHost,
			servers.SandboxSecret,
			servers.SandboxSuccessUri,
			httpProvider,
			oAuthTokenCache,
			logger
		);
	}
}
