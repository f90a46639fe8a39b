using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Network;

using Newtonsoft.Json.Linq;

using UriBuilder = System.UriBuilder;

namespace Eltador.UserAccounts
{
    /// <summary>
    /// Base class for OAuth access token providers using the authorization code grant type. This base class makes no
    /// assumptions about which web page to load when a login is requested and handling of login results.
    /// </summary>
    public abstract class OAuthProvider
    {
        private readonly IHttpProvider _httpProvider;
        private readonly OAuthTokenCache _tokenCache;
        private readonly string _authenticationTarget;
        private readonly string _authUriBase;
        private readonly string _tokenUriBase;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly Uri _redirectUri;
        private readonly ILogger _logger;
        /// <summary>
        /// Serialises login and refresh so that only one token request runs at a time.
        /// _accessTokenSync separately guards the token field, which Logout can change without the
        /// semaphore.
        /// </summary>
        private readonly SemaphoreSlim _requestSemaphore = new SemaphoreSlim(1, 1);
        private readonly Lock _accessTokenSync = new Lock();
        private readonly SHA256 _s256;
        private readonly RandomNumberGenerator _rng;
        /// <summary>
        /// The listener of the login in flight. A new login replaces it, and only the login that
        /// created it clears the field.
        /// </summary>
        private HttpListener? _authenticationCallbackListener;
        private OAuthTokenInfo? _accessTokenInfo;

        public OAuthTokenInfo? AccessTokenInfo => _accessTokenInfo;
        public event EventHandler<EventArgs>? AuthenticationChanged;

        public OAuthProvider(IHttpProvider httpProvider, OAuthTokenCache tokenCache, string authenticationTarget,
            string authUriBase, string tokenUriBase, string clientId, string? clientSecret, Uri redirectUri,
            ILogger logger)
        {
            _httpProvider = httpProvider;
            _tokenCache = tokenCache;
            _authenticationTarget = authenticationTarget;
            _authUriBase = authUriBase;
            _tokenUriBase = tokenUriBase;
            _clientId = clientId;
            _clientSecret = clientSecret!;
            _redirectUri = redirectUri;
            _logger = logger;
            _s256 = SHA256.Create();
            _rng = RandomNumberGenerator.Create();

            // Restores a token cached for the same target. If the read fails or no file exists,
            // the provider starts logged out.
            if (_tokenCache.TryRetrieveToken(_authenticationTarget, out var tokenInfo))
                _accessTokenInfo = tokenInfo;
        }

        /// <summary>
        /// Initiates an authorization code grant to retrieve an access token from the OAuth provider.
        /// </summary>
        /// <param name="scope">The desired scope of the access token.</param>
        /// <param name="cancellationToken">The cancellation token observed while awaiting the task result.</param>
        /// <returns>A task that represents the OAuth authorization process.</returns>
        public async Task<OAuthTokenInfo> LoginAsync(IEnumerable<string> scope, CancellationToken cancellationToken = default)
        {
            // The semaphore is held across the whole browser round trip, so a second login or a
            // refresh waits until this one ends or is cancelled.
            await _requestSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Clears the current token first, so AccessTokenInfo stays null until the new
                // token is stored.
                Logout();

                // Stops a listener left open by an earlier attempt so the new listener can
                // register the same redirect prefix.
                if (_authenticationCallbackListener?.IsListening ?? false)
                {
                    _authenticationCallbackListener.Stop();
                    _authenticationCallbackListener = null;
                }

                try
                {
                    // A null scope is treated as empty, and the set drops duplicate scope names.
                    var (code, codeVerifier) = await RequestAuthenticationCodeAsync(new HashSet<string>(scope ?? new string[0]), cancellationToken).ConfigureAwait(false);
                    var tokenInfo = await RequestAccessTokenAsync(code, codeVerifier, cancellationToken).ConfigureAwait(false);

                    // Stores the token only if no token appeared meanwhile. Otherwise the returned
                    // token differs and the login is reported as cancelled.
                    if (CompareExchangeToken(null, tokenInfo) != tokenInfo)
                        throw new OperationCanceledException("Another OAuth operation occurred during this operation.");

                    return tokenInfo;
                }
                catch (HttpListenerException e)
                {
                    // Listener failures, including a listener stopped by a newer login, surface as
                    // cancellation.
                    _logger.LogException(e);
                    throw new OperationCanceledException("Another OAuth operation occurred during this operation.");
                }
            }
            finally
            {
                _requestSemaphore.Release();
            }
        }

        /// <summary>
        /// Clears only the token read here. When it is already null, CompareExchangeToken returns
        /// early and no event is raised.
        /// </summary>
        public void Logout()
        {
            CompareExchangeToken(AccessTokenInfo, null);
        }

        /// <summary>
        /// Returns the authorization code and the PKCE verifier that must accompany it in the token
        /// request.
        /// </summary>
        private async Task<(string, string)> RequestAuthenticationCodeAsync(ICollection<string> scope, CancellationToken cancellationToken)
        {
            // Each value is 32 random bytes, which give 43 URL-safe characters once padding is
            // stripped. That length is within the 43 to 128 characters PKCE allows for a verifier.
            var state = GenerateState(32);
            var codeVerifier = GenerateState(32);
            using var urlEncodedContent = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "response_type", "code" },
                { "redirect_uri", GetRedirectUriString() },
                { "client_id", _clientId },
                { "scope", string.Join(" ", scope) },
                { "state", state },
                { "code_challenge", ToBase64UriSafe(_s256.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier))) },
                { "code_challenge_method", "S256" },
            });

            // FormUrlEncodedContent serves only to produce a correctly escaped query string.
            var builder = new UriBuilder(_authUriBase) { Query = await urlEncodedContent.ReadAsStringAsync().ConfigureAwait(false) };
            var requestUri = builder.Uri;
            var queryParameters = await RequestAuthenticationResultAsync(requestUri, cancellationToken).ConfigureAwait(false);

            // The provider's error takes precedence. After that, code and state must both be
            // present and the state must match the one sent, or the response belongs to another
            // request.
            var error = queryParameters.Get("error");
            var code = queryParameters.Get("code");
            var receivedState = queryParameters.Get("state");
            if (!string.IsNullOrEmpty(error)) throw new AuthenticationException(error);
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(receivedState)) throw new AuthenticationException($"Malformed OAuth response: {queryParameters}");
            if (receivedState != state) throw new AuthenticationException("Received someone else's OAuth response.");

            return (code, codeVerifier);
        }

        /// <summary>
        /// Handles the display of the authentication code request.
        /// </summary>
        /// <param name="requestUri">The formatted URI pointing to the OAuth endpoint requesting an authentication
        /// code.</param>
        /// <param name="cancellationToken">The cancellation token observed while waiting for the callback.</param>
        /// <returns>A task that represents the OAuth authentication process. The task result is a collection of
        /// parsed query parameters received in the login callback to the local redirect URI.</returns>
        async Task<System.Collections.Specialized.NameValueCollection> RequestAuthenticationResultAsync(Uri requestUri, CancellationToken cancellationToken)
        {
            // Stored in the field before starting so that a newer login can find and stop it.
            var listener = _authenticationCallbackListener = new HttpListener();

            try
            {
                // The prefix keeps the trailing slash HttpListener requires, while
                // GetRedirectUriString trims it for the OAuth parameters. Both values come from
                // _redirectUri.
                listener.Prefixes.Add(_redirectUri.ToString());
                listener.Start();

                DisplayWebPage(requestUri);

                HttpListenerContext context;
                // Cancellation aborts the listener, which makes GetContextAsync throw. The catch
                // turns that into OperationCanceledException and rethrows other failures
                // unchanged.
                using (cancellationToken.Register(() => listener.Abort()))
                {
                    try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                    catch { cancellationToken.ThrowIfCancellationRequested(); throw; }
                }

                var queryParameters = context.Request.QueryString;
                // The browser gets its page before the code is exchanged, so it shows completion
                // even if the token request later fails.
                OnAuthenticationResultReceived(context, context.Request.QueryString.Get("error_description"));

                return queryParameters;
            }
            finally
            {
                // If another login() operation occurred concurrently, this operation has been overthrown and the
                // listener has been replaced. Don't shut down listeners overriding this one.
                Interlocked.CompareExchange(ref _authenticationCallbackListener, null, listener);

                // Ensure the web page has some time to load until the listener goes down.
                Task.Delay(500).ContinueWith(_ => { if (listener.IsListening) listener.Stop(); }, CancellationToken.None);
            }
        }

        /// <summary>
        /// Override this function to customize handling of authentication requests received from the browser.
        /// </summary>
        /// <param name="context">The HTTP request context</param>
        /// <param name="oauthError">The potential OAuth error description</param>
        protected virtual void OnAuthenticationResultReceived(HttpListenerContext context, string? oauthError)
        {
            // The error text comes from the callback query and is HTML-encoded before being placed
            // in the page.
            var responseBuffer = Encoding.UTF8.GetBytes(oauthError == null
                ? "<html><head/><body>Login complete. Please return to the Eltador window.</body></html>"
                : "<html><head/><body>Login failed: " + WebUtility.HtmlEncode(oauthError) + "</body></html>");
            // The length is set before writing so the body is sent with a fixed length, and Close
            // completes the response.
            context.Response.ContentLength64 = responseBuffer.Length;
            context.Response.OutputStream.Write(responseBuffer, 0, responseBuffer.Length);
            context.Response.Close();
        }

        protected virtual string ModifyWebPageUrl(string url)
        {
            return url;
        }

        /// <summary>
        /// Override this function to customize how the web page with the authorization form is displayed.
        /// </summary>
        /// <param name="uri">The web page's URI.</param>
        protected virtual void DisplayWebPage(Uri uri)
        {
            // UseShellExecute opens the URL with the system's default handler instead of trying to
            // run it as an executable.
            Process.Start(new ProcessStartInfo {
                FileName = ModifyWebPageUrl(uri.ToString()),
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Throws on a non-success status. expires_in is read as seconds and turned into an
        /// absolute time on receipt: 3600 gives now plus one hour. A missing refresh_token yields
        /// null.
        /// </summary>
        protected virtual async Task<OAuthTokenInfo> GetTokenFromRequestAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var tokenHttpResponse = await _httpProvider.SendAsync(request, cancellationToken).ConfigureAwait(false);
            tokenHttpResponse.EnsureSuccessStatusCode();

            var tokenResponse = JObject.Parse(await tokenHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
            var expiresIn = TimeSpan.FromSeconds(tokenResponse.Value<int>("expires_in"));
            var accessToken = tokenResponse.Value<string>("access_token");
            var refreshToken = tokenResponse.Value<string>("refresh_token");
            var expiresAt = DateTimeOffset.Now.Add(expiresIn);

            return new OAuthTokenInfo(expiresAt, accessToken, refreshToken);
        }

        /// <summary>
        /// redirect_uri must equal the value sent with the authorization request, which is why both
        /// requests use GetRedirectUriString.
        /// </summary>
        Task<OAuthTokenInfo> RequestAccessTokenAsync(string code, string codeVerifier, CancellationToken cancellationToken)
        {
            var tokenRequest = new HttpRequestMessage(HttpMethod.Post, _tokenUriBase)
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "code", code },
                    { "redirect_uri", GetRedirectUriString() },
                    { "client_id", _clientId },
                    { "code_verifier", codeVerifier },
                    { "client_secret", _clientSecret },
                    { "grant_type", "authorization_code" },
                }),
            };

            return GetTokenFromRequestAsync(tokenRequest, cancellationToken);
        }

        /// <summary>
        /// Retrieve a token with maximum validity on a best effort basis. Attempts to refresh tokens that have or will
        /// have expired within the next 60 seconds.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token observed while waiting for results.</param>
        /// <returns>The token, if it has not expired.</returns>
        public Task<OAuthTokenInfo?> GetSafeAccessTokenAsync(CancellationToken cancellationToken = default)
            => GetSafeAccessTokenAsync(TimeSpan.FromSeconds(60), cancellationToken);

        /// <summary>
        /// Retrieve a token with at lease the desired validity. Attempts to refresh if currently held tokens' validity
        /// is below the desired duration.
        /// </summary>
        /// <param name="minimumValidity">The minimum "freshness" a token must have when it is returned. If the time
        /// span has elapsed between the function's return and the token's <see cref="OAuthTokenInfo.ExpiresAt"/>, the
        /// token will be refreshed.</param>
        /// <param name="cancellationToken">The cancellation token observed while waiting for results.</param>
        /// <returns>The token, if it has not expired.</returns>
        public async Task<OAuthTokenInfo?> GetSafeAccessTokenAsync(TimeSpan minimumValidity, CancellationToken cancellationToken = default)
        {
            // Shares the semaphore with LoginAsync, so a refresh waits for a login in progress.
            await _requestSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);

            try
            {
            // With no token held, the caller is logged out and gets null rather than an exception.
            if (AccessTokenInfo is not { } previousTokenInfo)
                return null;

            try
            {
                // The held token is returned while it stays valid beyond minimumValidity. With 60
                // s, it is refreshed once fewer than 60 s remain.
                if (previousTokenInfo.ExpiresAt > DateTimeOffset.Now + minimumValidity)
                    return AccessTokenInfo;
            }
            catch (ArgumentOutOfRangeException) // Arithmetic overflow, not expired
            { }

            // A token inside the validity margin that has no refresh token can only be replaced by
            // a new login.
            if (previousTokenInfo.RefreshToken == null)
                throw new InvalidOperationException("The current access token has expired and does not support refreshing.");

            var tokenRequest = new HttpRequestMessage(HttpMethod.Post, _tokenUriBase)
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "client_id", _clientId },
                    { "client_secret", _clientSecret },
                    { "refresh_token", previousTokenInfo.RefreshToken! },
                }),
            };
            tokenRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_clientId + ":" + _clientSecret)));

            var tokenInfo = await GetTokenFromRequestAsync(tokenRequest, cancellationToken).ConfigureAwait(false);
            // If a login or logout replaced the token during the request, the refreshed token is
            // discarded and the current one is returned.
            return CompareExchangeToken(previousTokenInfo, tokenInfo);
            }
            finally
            {
                _requestSemaphore.Release();
            }
        }

        /// <summary>
        /// Replaces the token only if it still equals comparand, persists the change to the cache,
        /// and raises AuthenticationChanged. The token held afterwards is returned, so a result
        /// different from value means the race was lost. Equal arguments are a no-op with no event.
        /// </summary>
        protected OAuthTokenInfo? CompareExchangeToken(OAuthTokenInfo? comparand, OAuthTokenInfo? value)
        {
            if (Equals(comparand, value))
                return _accessTokenInfo;

            lock (_accessTokenSync)
            {
                if (Equals(_accessTokenInfo, comparand))
                {
                    _accessTokenInfo = value;
                    if (value.HasValue)
                        _tokenCache.StoreToken(_authenticationTarget, value.Value);
                    else
                        _tokenCache.RemoveToken(_authenticationTarget);
                }
                else
                {
                    return _accessTokenInfo;
                }
            }

            // Raised after the lock is released, so handlers never run while holding it.
            AuthenticationChanged?.Invoke(this, EventArgs.Empty);
            return _accessTokenInfo;
        }

        private string GenerateState(uint byteCount)
        {
            var random = new byte[byteCount];
            _rng.GetBytes(random);
            return ToBase64UriSafe(random);
        }

        private string GetRedirectUriString()
        {
            // Drops a trailing slash so the value is identical in both OAuth requests.
            return _redirectUri.ToString().TrimEnd('/');
        }

        private static string ToBase64UriSafe(byte[] buffer)
        {
            // Base64url without padding, as PKCE uses: '+' becomes '-', '/' becomes '_', and '='
            // is removed.
            return Convert.ToBase64String(buffer).Replace("+", "-").Replace("/", "_").Replace("=", "");
        }

        /// <summary>
        /// The OS-assigned port is held only while this method runs, and the caller binds it again
        /// later.
        /// </summary>
        public static Uri GetLocalRedirectUri()
        {
            // Let the OS assign a port by setting 0 and then fetching the OS assigned port:
            var tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            try
            {
                var portNumber = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
                // Built from host and port with an empty path, so the URI ends in '/' as
                // HttpListener prefixes require.
                return new UriBuilder(Uri.UriSchemeHttp, IPAddress.Loopback.ToString(), portNumber).Uri;
            }
            finally
            {
                tcpListener.Stop();
            }
        }
    }
}
