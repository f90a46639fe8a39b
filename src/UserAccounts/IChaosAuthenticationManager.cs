/*
 * Authentication manager that also provides user account license keys and asynchronously fetches a
 * cancellable authentication token, which may be null.
 */
using System.Threading;
using System.Threading.Tasks;
using Eltador.Account.Authentication;
using Eltador.License;

namespace Eltador.UserAccounts
{
    public interface IChaosAuthenticationManager : IAuthenticationManager, IUserAccountLicenseKeyProvider
    {
        Task<string?> GetAuthenticationTokenAsync(CancellationToken cancellationToken = default);
    }
}
