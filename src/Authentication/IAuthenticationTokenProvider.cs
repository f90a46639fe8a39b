namespace Eltador.Authentication;

/// <summary>
/// Hands out the signed-in user's token for requests to a host.
/// </summary>
public interface IAuthenticationTokenProvider
{
	Task<string> GetAuthenticationTokenAsync(string domain, CancellationToken cancellationToken = default);
}
