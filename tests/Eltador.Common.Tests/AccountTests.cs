/*
 * Tests sign-in, token caching and licence lookup against a loopback OAuth server. Each test
 * builds settings, a proxy-aware HTTP provider and an encrypted token cache over its own temporary
 * directory, then drives the provider, authentication manager, token provider, account state and
 * user data against the server and a recording licence client. A token reaches the code in one of
 * two ways: through a full browser login with LoopbackProvider, or by Seed, which writes a
 * server-issued token straight into the shared cache under a target name. Every provider and
 * manager built in one test shares that cache, so a second provider that reads a token back proves
 * the token was stored.
 */
using System.Net;
using System.Security.Authentication;
using Autofac;
using Eltador.Account.Authentication;
using Eltador.EltadorSettings;
using Eltador.License;
using Eltador.License.Dto;
using Eltador.Network;
using Eltador.Stubs.Host;
using Eltador.Uploads;
using Eltador.UploadsMigration;
using Eltador.UserAccount.Client;
using Eltador.UserAccounts;
using Xunit;

namespace Eltador.Common.Tests;

public class AccountTests : TempDirTest, IDisposable
{
    /// <summary>
    /// Secret is given to both the server and the provider so the code exchange succeeds.
    /// SuccessPage is the page the login redirects to, and the login test checks it.
    /// </summary>
    const string Secret = "test-secret", SuccessPage = "https://accounts.vendor.example/login/success/";
    /// <summary>
    /// Cache key for the production endpoint's token; Seed stores tokens here so the manager finds
    /// them while the endpoint setting is Production.
    /// </summary>
    const string ProductionTarget = "ChaosSSO@https://ssooauth.vendor.example";

    /// <summary>
    /// The default provider and the default accounts client both use this server, so tokens it
    /// issues are accepted everywhere unless a test passes another server.
    /// </summary>
    readonly LoopbackOAuthServer _server = new("YOUR_CLIENT_ID", Secret);
    readonly RecordingLogger _logger = new();
    readonly StandInLicenseClient _license = new();
    readonly XmlProjectSettings _settings;
    readonly HttpProvider _http;
    readonly OAuthTokenCache _cache;

    public AccountTests()
    {
        _settings = new XmlProjectSettings(Fs, new TestDirectories(Dir), _logger);
        _http = new HttpProvider(new WebProxyProvider(_settings));
        // The cache lives in the same directory as the settings, so a new provider or container in
        // the same test reads what an earlier one stored.
        _cache = new OAuthTokenCache(Fs, new TestDirectories(Dir), _logger);
    }

    /// <summary>The vendor's provider pointed at the loopback server; the server's browser opens the page instead of the OS.</summary>
    sealed class LoopbackProvider(LoopbackOAuthServer server, IHttpProvider http, OAuthTokenCache cache)
        : ChaosOAuthProvider(server.Host, Secret, SuccessPage, http, cache, new RecordingLogger())
    {
        /// <summary>
        /// Set when the provider asks to show its login page; a test awaits it to see the status
        /// and redirect the browser finally received.
        /// </summary>
        public Task<(HttpStatusCode Status, Uri? Location)>? Browser;
        /// <summary>
        /// Sends the page to the server's own browser, so no system browser opens during tests.
        /// </summary>
        protected override void DisplayWebPage(Uri uri) => Browser = server.BrowseAsync(uri);
    }

    /// <summary>
    /// Passing another server gives a provider for a different host; its empty cache lookup shows
    /// that tokens are kept per host.
    /// </summary>
    LoopbackProvider Provider(LoopbackOAuthServer? server = null) => new(server ?? _server, _http, _cache);

    /// <summary>
    /// Issues a real token pair from _server for the account, valid for one hour, and caches it
    /// under target, so tests can skip the browser login.
    /// </summary>
    OAuthTokenInfo Seed(string target, string account)
    {
        var (access, refresh) = _server.Issue(account);
        var token = new OAuthTokenInfo(DateTimeOffset.Now.AddHours(1), access, refresh);
        _cache.StoreToken(target, token);
        return token;
    }

    /// <summary>
    /// All providers share _http and _cache; without an explicit client, account lookups go to
    /// _server.
    /// </summary>
    ChaosAuthenticationManager Manager(StandInUserAccountClient? accounts = null) =>
        new(new ChaosOAuthProviders(_http, _cache, _logger), _settings, accounts ?? new StandInUserAccountClient(_server));

    /// <summary>
    /// Hides the base Dispose so the server stops before the base cleanup runs.
    /// </summary>
    public new void Dispose()
    {
        _server.Dispose();
        base.Dispose();
    }

    [Fact]
    public async Task Login_ExchangesPkceCodeAtLoopbackServerAndCachesToken()
    {
        // With a sign-in account set, the server's browser completes the login; the denied test
        // leaves it unset.
        _server.SignInAccount = "acc-1";
        var provider = Provider();
        var token = await provider.LoginAsync();
        Assert.Equal("acc-1", _server.AccountOf(token.AccessToken));
        // A successful login ends with a 302 redirect to SuccessPage.
        Assert.Equal((HttpStatusCode.Redirect, new Uri(SuccessPage)), await provider.Browser!);
        Assert.Equal(token, Provider().AccessTokenInfo);
        using var other = new LoopbackOAuthServer("YOUR_CLIENT_ID", Secret);
        // A server with the same client id and secret but a different host finds no cached token.
        Assert.Null(Provider(other).AccessTokenInfo);
    }

    [Fact]
    public async Task Login_DeniedByUser_FailsWithOAuthErrorAndShowsIt()
    {
        var provider = Provider();
        // When the user denies, LoginAsync throws AuthenticationException. The browser still gets
        // a 200 page that shows the error, and no token is kept.
        await Assert.ThrowsAsync<AuthenticationException>(() => provider.LoginAsync());
        Assert.Equal(HttpStatusCode.OK, (await provider.Browser!).Status);
        Assert.Null(provider.AccessTokenInfo);
    }

    [Fact]
    public async Task SafeAccessToken_RefreshedOnlyWhenCloseToExpiry()
    {
        _server.SignInAccount = "acc-1";
        // Tokens live 30 s. A 10 s margin leaves the token as it is, while the default margin must
        // be wider than the remaining lifetime for the refresh to happen.
        _server.TokenLifetime = TimeSpan.FromSeconds(30);
        var provider = Provider();
        var token = await provider.LoginAsync();
        Assert.Equal(token, await provider.GetSafeAccessTokenAsync(TimeSpan.FromSeconds(10)));
        var refreshed = (await provider.GetSafeAccessTokenAsync())!.Value;
        Assert.NotEqual(token.AccessToken, refreshed.AccessToken);
        Assert.Equal("acc-1", _server.AccountOf(refreshed.AccessToken));
        // The refreshed token is written back to the cache, where a new provider reads it.
        Assert.Equal(refreshed, Provider().AccessTokenInfo);
    }

    [Fact]
    public async Task Logout_DropsTokenAndCacheFile()
    {
        _server.SignInAccount = "acc-1";
        var provider = Provider();
        await provider.LoginAsync();
        var changes = 0;
        provider.AuthenticationChanged += (_, _) => changes++;
        // Logout raises AuthenticationChanged exactly once, drops the token in memory and in the
        // cache, and then makes GetSafeAccessTokenAsync return null.
        provider.Logout();
        Assert.Equal((1, (OAuthTokenInfo?)null, (OAuthTokenInfo?)null), (changes, provider.AccessTokenInfo, Provider().AccessTokenInfo));
        Assert.Null(await provider.GetSafeAccessTokenAsync());
    }

    [Fact]
    public void TokenCache_EncryptsFilePerTargetAndReadsBackAfterShorterRewrite()
    {
        // The first access token is 500 characters, so the second store writes a shorter file over
        // a longer one; reading it back must still give exactly the shorter token.
        var token = new OAuthTokenInfo(DateTimeOffset.Now.AddHours(1), new string('a', 500), "refresh");
        _cache.StoreToken("A", token);
        var shorter = new OAuthTokenInfo(token.ExpiresAt, "plain-access-token", "r");
        _cache.StoreToken("A", shorter);
        Assert.True(_cache.TryRetrieveToken("A", out var back));
        Assert.Equal(shorter, back);
        Assert.False(_cache.TryRetrieveToken("B", out _));
        // One file per target under local/Sessions, and its text must not contain the access token
        // in plain form.
        var file = Assert.Single(Directory.GetFiles(P("local", "Sessions")));
        Assert.DoesNotContain("plain-access-token", File.ReadAllText(file));
        _cache.RemoveToken("A");
        Assert.False(_cache.TryRetrieveToken("A", out _));
    }

    [Fact]
    public async Task AuthenticationManager_UsesTokenOfSelectedEndpointOnly()
    {
        Seed(ProductionTarget, "acc-7");
        var accounts = new StandInUserAccountClient(_server);
        accounts.SetLicenseKeys("acc-7", "KEY-1", "KEY-2");
        var manager = Manager(accounts);
        var statuses = new List<AuthenticationStatus>();
        // Subscribing after construction means the first Authenticated is not recorded. The three
        // statuses expected later come from switching to Sandbox, switching back, and clearing.
        manager.AuthenticationStatusChanged += statuses.Add;
        Assert.Equal((AuthenticationStatus.Authenticated, "acc-7"), (manager.AuthenticationStatus, manager.AccountId));
        Assert.Equal(["KEY-1", "KEY-2"], await manager.GetLicensesAsync());

        // Sandbox uses another cache target that holds no token, so the manager reports no
        // account, no licences and no token.
        _settings.WebservicesEndpoint = PluginEndpointType.Sandbox;
        Assert.Equal((AuthenticationStatus.Unauthenticated, (string?)null), (manager.AuthenticationStatus, manager.AccountId));
        Assert.Empty(await manager.GetLicensesAsync());
        Assert.Null(await manager.GetAuthenticationTokenAsync());

        _settings.WebservicesEndpoint = PluginEndpointType.Production;
        manager.ClearAuthenticationToken();
        Assert.Equal([AuthenticationStatus.Unauthenticated, AuthenticationStatus.Authenticated, AuthenticationStatus.Unauthenticated], statuses);
        // Clearing removes the token from the cache as well, not just from memory.
        Assert.False(_cache.TryRetrieveToken(ProductionTarget, out _));
    }

    [Fact]
    public async Task AuthenticationManager_InStartedModule_RefreshesAndSignsOutAtStandInServer()
    {
        using var stand = new StandInHost();
        using var c = Joined.Container(stand, Dir);
        var (access, refresh) = stand.SignIn.Issue("acc-1");
        // The token expires in 30 s, so the full module refreshes it. The token returned differs
        // from the stored access token but belongs to the same account.
        c.Resolve<OAuthTokenCache>().StoreToken("ChaosSSO@" + stand.SignIn.Host, new OAuthTokenInfo(DateTimeOffset.Now.AddSeconds(30), access, refresh));
        var (manager, state) = (c.Resolve<IChaosAuthenticationManager>(), c.Resolve<UserAccountStateProvider>());
        Assert.True(state.UserIsLoggedIn);
        var token = await manager.GetAuthenticationTokenAsync();
        Assert.Equal((false, "acc-1"), (token == access, stand.SignIn.AccountOf(token!)));
        manager.ClearAuthenticationToken();
        Assert.False(state.UserIsLoggedIn);
    }

    [Fact]
    public async Task AuthenticationManager_TokenRefusedByAccountService_GivesNoLicences()
    {
        // A token from another server is not accepted by the accounts client built over _server;
        // the manager then gives an empty licence list instead of throwing.
        using var foreign = new LoopbackOAuthServer("YOUR_CLIENT_ID", Secret);
        var (access, refresh) = foreign.Issue("acc-7");
        _cache.StoreToken(ProductionTarget, new OAuthTokenInfo(DateTimeOffset.Now.AddHours(1), access, refresh));
        Assert.Empty(await Manager().GetLicensesAsync());
    }

    [Theory]
    [InlineData("vendor.example", true)]
    [InlineData("accounts.VENDOR.example", true)]
    [InlineData("evilvendor.example", false)]
    public async Task TokenProvider_HandsTokenOnlyToVendorHosts(string host, bool handedOut)
    {
        var token = Seed(ProductionTarget, "acc-1");
        var task = new UserAccountAuthenticationTokenProvider(Manager()).GetAuthenticationTokenAsync(host);
        // The provider may return a null task for a host that is refused; both a null task and a
        // null result count as no token.
        Assert.Equal(handedOut ? token.AccessToken : null, task == null ? null : await task);
    }

    UserAccountStateProvider StateProvider(IAuthenticationManager? manager = null) =>
        new(manager ?? Manager(), _license, _license, _license, _logger);

    [Fact]
    public async Task UserAccountState_FollowsSignInAndClassifiesGrantedLicence()
    {
        Seed(ProductionTarget, "acc-1");
        var manager = Manager();
        var state = StateProvider(manager);
        var changed = new List<string?>();
        state.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        Assert.True(state.UserIsLoggedIn);
        manager.ClearAuthenticationToken();
        Assert.False(state.UserIsLoggedIn);
        // Signing out raises exactly one change, for UserIsLoggedIn.
        Assert.Equal([nameof(state.UserIsLoggedIn)], changed);

        _license.Grant("K-1", "C-1", LicenseType.Trial);
        Assert.Equal((MigrationLicenseType.Trial, false), await state.GetMigrationLicenseInformationAsync());
    }

    /// <summary>
    /// Trial wins over any flag, Educational wins over NotForResale, and a Promo-only licence gives
    /// Undefined with the fallback flag set.
    /// </summary>
    [Theory]
    [InlineData(LicenseType.Trial, LicenseFlags.Educational, MigrationLicenseType.Trial, false)]
    [InlineData(LicenseType.Commercial, LicenseFlags.Educational | LicenseFlags.NotForResale, MigrationLicenseType.Educational, false)]
    [InlineData(LicenseType.NonCommercial, LicenseFlags.NotForResale, MigrationLicenseType.NotForResale, false)]
    [InlineData(LicenseType.Commercial, LicenseFlags.Promo, MigrationLicenseType.Undefined, true)]
    public async Task UserAccountState_RanksTrialOverEducationalOverNotForResale(LicenseType type, LicenseFlags flags, MigrationLicenseType expected, bool fallback)
    {
        _license.Grant("K-1", "C-1", type, flags);
        Assert.Equal((expected, fallback), await StateProvider().GetMigrationLicenseInformationAsync());
    }

    [Fact]
    public async Task UserAccountState_WithoutLicence_IsRefused()
    {
        // No granted licence makes the query throw EltadorLicenseInvalidException.
        await Assert.ThrowsAsync<EltadorLicenseInvalidException>(() => StateProvider().GetMigrationLicenseInformationAsync());
    }

    [Fact]
    public async Task UserAccountState_LicenceChangedDuringCalculation_AnswersForNewLicence()
    {
        var state = StateProvider();
        _license.Grant("K-1", "C-1", LicenseType.Trial);
        Assert.Equal(MigrationLicenseType.Trial, (await state.GetMigrationLicenseInformationAsync()).LicenseType);
        // The delay keeps the query for K-2 (NotForResale) pending while K-3 (Educational) is
        // granted, and the answer must follow K-3.
        _license.ResponseDelay = TimeSpan.FromMilliseconds(100);
        _license.Grant("K-2", "C-2", LicenseType.Commercial, LicenseFlags.NotForResale);
        var pending = state.GetMigrationLicenseInformationAsync();
        _license.Grant("K-3", "C-3", LicenseType.Commercial, LicenseFlags.Educational);
        Assert.Equal(MigrationLicenseType.Educational, (await pending).LicenseType);
    }

    [Fact]
    public async Task UserAccountState_CallerCancellation_EndsTheCalculation()
    {
        _license.Grant("K-1", "C-1", LicenseType.Trial);
        // The response never arrives, so only the 50 ms cancellation can end the call; WaitAsync
        // caps the wait at 5 s so a hang fails the test.
        _license.ResponseDelay = Timeout.InfiniteTimeSpan;
        using var cts = new CancellationTokenSource(50);
        var call = StateProvider().GetMigrationLicenseInformationAsync(cts.Token);
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => call.WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Theory]
    [InlineData(LicenseType.Commercial, LicenseFlags.None, "C-1")]
    [InlineData(LicenseType.Trial, LicenseFlags.Promo, "C-1")]
    [InlineData(LicenseType.Trial, LicenseFlags.Educational, "")]
    public void UserData_CustomerIdOnlyForFullOrPromoLicence(LicenseType type, LicenseFlags flags, string customerId)
    {
        var data = new UserDataProvider(_license);
        // Before any grant, CustomerId is empty and no ids are listed.
        Assert.Equal(("", 0), (data.CustomerId, data.AllCustomerIds.Count()));
        _license.Grant("K-0", "C-0", LicenseType.Trial);
        // K-0 is a plain trial. CustomerId takes K-1's customer only for a commercial or promo
        // licence, and AllCustomerIds lists both customers in grant order.
        _license.Grant("K-1", "C-1", type, flags);
        Assert.Equal(customerId, data.CustomerId);
        Assert.Equal(["C-0", "C-1"], data.AllCustomerIds);
        Assert.Equal($"{Environment.UserName}@{Environment.MachineName}", data.UserIdForWebExport);
    }
}
