// Stand-in for the sign-in service's client contract: the authentication status the module reports.
namespace Eltador.Account.Authentication;

public enum AuthenticationStatus
{
	Unauthenticated,
	Authenticated,
}

public interface IAuthenticationManager
{
	AuthenticationStatus AuthenticationStatus { get; }

	event Action<AuthenticationStatus> AuthenticationStatusChanged;

	void ClearAuthenticationToken();
}
