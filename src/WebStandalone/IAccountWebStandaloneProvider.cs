using System;
using System.Threading.Tasks;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone
{
    /// <summary>
    /// ReplaceAsync returns null when the replacement fails. If deleting the source fails, the
    /// local replacement is skipped.
    /// </summary>
    public interface IAccountWebStandaloneProvider : IOnlineWebStandaloneProvider
    {
        /// <summary>
        /// Replaces the given source with the given target account identified by id
        /// </summary>
        /// <param name="sourceId">The id of the asset to replace the target with</param>
        /// <param name="targetId">The id of the asset to replace</param>
        /// <remarks>
        /// This operation will unpin the source asset as well as delete it, which might fail.
        /// If the delete operation fails, the local replace operation will not be executed
        /// </remarks>
        Task<PackageDetails?> ReplaceAsync(Guid sourceId, Guid targetId);
    }
}
