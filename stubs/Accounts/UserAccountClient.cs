// Stand-in for the user-account web service client: licence keys per account, for access tokens that the sign-in server issued.
using System.Net;
using Eltador.Account.Authentication;

namespace Eltador.UserAccount.Client;

public interface IUserAccountClient
{
	Task<string[]> GetAssociatedLicenseKeysAsync(string accessToken);
}

public sealed class StandInUserAccountClient(LoopbackOAuthServer signInServer) : IUserAccountClient
{
	private readonly Dictionary<string, string[]> _keys = new();

	/// <summary>Associates licence keys with an account, as buying or assigning a licence does.</summary>
	public void SetLicenseKeys(string account, params string[] keys) => _keys[account] = keys;

	public Task<string[]> GetAssociatedLicenseKeysAsync(string accessToken) => signInServer.AccountOf(accessToken) is { } account
		? Task.FromResult(_keys.GetValueOrDefault(account, []))
		: Task.FromException<string[]>(new HttpRequestException("Unauthorized", null, HttpStatusCode.Unauthorized));
}
