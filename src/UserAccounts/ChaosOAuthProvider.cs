/*
 * OAuth provider for one sign-in host. It builds the authorize, token and user-info addresses by
 * appending fixed paths to the host, so the host needs no trailing slash. After a successful
 * sign-in it redirects the browser to a success page. It can also fetch the user's display name
 * and email with a bearer token.
 */
using Eltador.Network;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.UserAccounts
{
	public class ChaosOAuthProvider : OAuthProvider
	{
		private const string AuthorizePath = "/oauth/authorize";
		private const string TokenUriPath = "/oauth/token";
		private const string UserInfoPath = "/oidc/userinfo";

		private const string AuthenticationTarget = "ChaosSSO";
		private const string ClientId = "YOUR_CLIENT_ID";

		private readonly string _userInfoUri;
		private readonly string _successUri;
		private readonly IHttpProvider _httpProvider;

		static ChaosOAuthProvider()
		{
			// Enforce TLS 1.2 usage as some Windows versions have TLS 1.2 disabled by default.
			ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
		}

		/// <summary>
		/// The base gets a target name made of "ChaosSSO@" plus the host, and the authorize and
		/// token addresses under that host.
		/// </summary>
		public ChaosOAuthProvider(
			string host,
			string clientSecret,
			string successUri,
			IHttpProvider httpProvider,
			OAuthTokenCache oAuthTokenCache,
			ILogger logger)
			: base(
				httpProvider,
				oAuthTokenCache,
				AuthenticationTarget + "@" + host,
				host + AuthorizePath,
				host + TokenUriPath,
				ClientId,
				clientSecret,
				GetLocalRedirectUri(),
				logger)
		{
			_userInfoUri = host + UserInfoPath;
			_successUri = successUri;
			_httpProvider = httpProvider;
		}

		protected override void OnAuthenticationResultReceived(HttpListenerContext context, string oauthError)
		{
			// On an error the base handling shows the error and closes the response.
			if (oauthError != null)
			{
				base.OnAuthenticationResultReceived(context, oauthError);
				return;
			}

			// jump to website after authentication
			context.Response.StatusCode = (int)HttpStatusCode.Redirect; // 302
			context.Response.Headers.Set(HttpResponseHeader.Location, _successUri);
			context.Response.Close();
		}

		/// <summary>
		/// Authenticates the user.
		/// </summary>
		/// <returns>User bearer token.</returns>
		public Task<OAuthTokenInfo> LoginAsync(CancellationToken cancellationToken = default)
		{
			return LoginAsync(null, cancellationToken);
		}

		public async Task<(string userName, string email)> GetUserInfoAsync(OAuthTokenInfo token, CancellationToken cancellationToken = default)
		{
			// Make the request:
			using var request = new HttpRequestMessage(HttpMethod.Post, _userInfoUri);
			request.Headers.Add("Authorization", "Bearer " + token.AccessToken);

			// A non-success status throws HttpRequestException.
			using var response = await _httpProvider.SendAsync(request, cancellationToken, default);
			response.EnsureSuccessStatusCode();

			var result = JObject.Parse(await response.Content.ReadAsStringAsync());

			var givenName = result.Value<string>("given_name");
			var familyName = result.Value<string>("family_name");
			var email = result.Value<string>("email");
			
			// A missing name part becomes an empty string. For example, given name "Ana" with no
			// family name yields "Ana ".
			return (givenName + " " + familyName, email);
		}
	}
}
