/*
 * Online panorama operations: adjusting for uploaded panoramas and finding deleted ones in
 * string-keyed dictionaries, plus uploading with optional byte-count progress, and deleting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface IOnlinePanoramaProvider
    {
        Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas);

        Task<IEnumerable<PanoramaData>> GetDeletedAsync(IDictionary<string, PanoramaData> panoramas);

        Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress>? progress);

        Task DeleteAsync(PanoramaData panorama);
    }
}
