/*
 * Authentication manager backed by two OAuth providers. The project's endpoint setting picks the
 * active one. Token changes on either provider, and any project setting change, re-check the
 * status. A status that differs from the last one seen updates AccountId and raises
 * AuthenticationStatusChanged. License keys and the bearer token are fetched with the active
 * provider's token; some network and state errors give empty results.
 */
using Eltador.Account.Authentication;
using Eltador.EltadorSettings;
using Eltador.License;
using Eltador.UserAccount.Client;
using JetBrains.Annotations;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.UserAccounts
{
	[UsedImplicitly]
	public class ChaosAuthenticationManager : IChaosAuthenticationManager, IUserAccountLicenseKeyProvider
	{
		private const string AuthenticationError = "Authentication now takes place with ChaosOAuthProvider";

		private readonly ChaosOAuthProviders _authProviders;
		private readonly IProjectSettings _projectSettings;
		private readonly IUserAccountClient _userAccountClient;
		/// <summary>
		/// Last status seen, so that the event fires only on a real change.
		/// </summary>
		private AuthenticationStatus _lastAuthenticationStatus;

		/// <summary>
		/// The active provider follows the project's endpoint setting: the Production endpoint uses
		/// Production, anything else uses Sandbox.
		/// </summary>
		private ChaosOAuthProvider AuthProvider => _projectSettings.WebservicesEndpoint == PluginEndpointType.Production ? _authProviders.Production : _authProviders.Sandbox;

		public ChaosAuthenticationManager(
			ChaosOAuthProviders authProviders,
			IProjectSettings projectSettings,
			IUserAccountClient userAccountClient)
		{
			_authProviders = authProviders;
			_projectSettings = projectSettings;
			_userAccountClient = userAccountClient;

			_authProviders.Production.AuthenticationChanged += OnAuthenticationChanged;
			_authProviders.Sandbox.AuthenticationChanged += OnAuthenticationChanged;
			// Switching the endpoint can switch the active provider and thus the status, so
			// setting changes are handled too. Any property change triggers the check, but the
			// event fires only on a difference.
			_projectSettings.PropertyChanged += OnAuthenticationChanged;

			// Set before any event can arrive, so the first event reports a real change.
			_lastAuthenticationStatus = AuthenticationStatus;
			UpdateAccountId();
		}

		private void OnAuthenticationChanged(object sender, EventArgs e)
		{
			var authenticationStatus = AuthenticationStatus;
			if (authenticationStatus != _lastAuthenticationStatus)
			{
				UpdateAccountId();
				_lastAuthenticationStatus = authenticationStatus;
				AuthenticationStatusChanged?.Invoke(authenticationStatus);
			}
		}
		private void UpdateAccountId()
		{
			var authenticationToken = AuthProvider.AccessTokenInfo?.AccessToken;
			// Null while the active provider holds no access token.
			AccountId = authenticationToken != null ? ParseAccountId(authenticationToken) : null;
		}

		public string AccountId { get; private set; }

		public AuthenticationStatus AuthenticationStatus => AuthProvider.AccessTokenInfo?.AccessToken != null
			? AuthenticationStatus.Authenticated
			: AuthenticationStatus.Unauthenticated;

		public event Action<AuthenticationStatus> AuthenticationStatusChanged;

		/// <summary>
		/// Authentication now takes place with <see cref="ChaosOAuthProvider"/>.
		/// </summary>
		[Obsolete(AuthenticationError, true)]
		public Task<AuthenticationStatus> AuthenticateAsync(string login, string password, CancellationToken cancellationToken = default) => throw new NotSupportedException(AuthenticationError);

		public void ClearAuthenticationToken()
		{
			// Logs out only the active provider; the other keeps its tokens.
			AuthProvider.Logout();
		}

		public async Task<string[]> GetLicensesAsync(CancellationToken cancellationToken = default)
		{
			try
			{
				// Cancellation and errors other than InvalidOperationException or
				// HttpRequestException propagate. The two listed ones, like a missing token, give
				// an empty array.
				var tokenInfo = await AuthProvider.GetSafeAccessTokenAsync(cancellationToken);
				if (tokenInfo != null && tokenInfo.Value.AccessToken != null)
				{
					return await _userAccountClient.GetAssociatedLicenseKeysAsync(tokenInfo.Value.AccessToken);
				}
			}
			catch (Exception e) when (e is InvalidOperationException or HttpRequestException) 
			{ }

			return Array.Empty<string>();
		}

		public async Task<string> GetAuthenticationTokenAsync(CancellationToken cancellationToken = default)
		{
			try
			{
				// Same error handling as GetLicensesAsync, but with null as the result instead of
				// an empty array.
				var tokenInfo = await AuthProvider.GetSafeAccessTokenAsync(cancellationToken).ConfigureAwait(false);
				if (tokenInfo != null && tokenInfo.Value.AccessToken != null)
				{
					return tokenInfo.Value.AccessToken;
				}
			}
			catch (Exception e) when (e is InvalidOperationException or HttpRequestException)
			{ }

			// Authentication token is optional
			return null;
		}

		/// <summary>
		/// Only decodes the token's claims and returns the first "resource_owner_id" value, or
		/// null. A token that is not a well-formed JWT makes ReadJwtToken throw.
		/// </summary>
		private static string ParseAccountId(string token)
		{
			var tokenHandler = new JwtSecurityTokenHandler();
			var jwtModel = tokenHandler.ReadJwtToken(token);
			return jwtModel.Claims.FirstOrDefault(claim => claim.Type == "resource_owner_id")?.Value;
		}
	}
}
