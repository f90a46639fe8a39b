/*
 * Online storage of web standalone packages: uploading with optional byte progress and
 * cancellation, listing user-identified packages, fetching one by Guid with a possibly null
 * result, deleting by Guid and user identity, and announcing uploads through PackageUploaded.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone
{
    public interface IOnlineWebStandaloneProvider
    {
        event EventHandler<PackageUploadedEventArgs> PackageUploaded;
        
        Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<ByteCountProgress>? progress, CancellationToken cancellationToken);
        
        Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync();

        Task<PackageDetails?> GetAsync(Guid packageId);

        Task DeleteAsync(Guid packageId, UserIdentity userIdentity);
    }
}
