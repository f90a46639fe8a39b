/*
 * Account-side panorama operations, all asynchronous: fetching image bytes by account view Guid,
 * adjusting for uploaded panoramas, and downloading thumbnails over string-keyed dictionaries,
 * plus uploading, deleting and replacing panoramas.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface IAccountPanoramaProvider
    {        
        Task<byte[]> GetPanoramaImageAsync(Guid accountViewId);
        Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas);
        Task DownloadThumbnailsAsync(IDictionary<string, PanoramaData> panoramas, Action<PanoramaReadEventArgs> onFinished);
        Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress>? progress);
        Task DeleteAsync(PanoramaData panorama);
        /// <summary>
        /// Replaces by target Guid with optional byte progress; the result may be null.
        /// </summary>
        Task<PanoramaData?> ReplaceAsync(PanoramaData sourcePanoramaData, IProgress<ByteCountProgress>? progress, Guid targetId);
    }
}
