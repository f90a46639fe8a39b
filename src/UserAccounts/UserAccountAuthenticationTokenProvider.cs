/*
 * Hands out the user-account bearer token only for requests to one allowed domain and its
 * subdomains.
 */
using Eltador.Authentication;
using JetBrains.Annotations;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.UserAccounts
{
	[UsedImplicitly]
	public class UserAccountAuthenticationTokenProvider : IAuthenticationTokenProvider
	{
		private readonly IChaosAuthenticationManager _authenticationManager;

		public UserAccountAuthenticationTokenProvider(IChaosAuthenticationManager authenticationManager)
		{
			_authenticationManager = authenticationManager;
		}

		public Task<string> GetAuthenticationTokenAsync(string domain, CancellationToken cancellationToken = default)
		{
			if (!IsHostAllowed(domain))
			{
				// For other domains the method returns null itself, not a task.
				return null;
			}
			return _authenticationManager.GetAuthenticationTokenAsync(cancellationToken);
		}

		private static bool IsHostAllowed(string requestedDomain)
		{
			// Case-insensitive: an exact match or any name ending in a dot plus the domain. A name
			// that merely ends with the domain letters, without the dot, fails. A null domain
			// throws at EndsWith.
			if (string.Equals(requestedDomain, "vendor.example", StringComparison.InvariantCultureIgnoreCase)
				|| requestedDomain.EndsWith(".vendor.example", StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			return false;
		}
	}
}
