/*
 * Panorama management that combines file-keyed local actions (add, save, delete) with cloud
 * actions (upload, cloud delete, replace, view links, upload checks with or without trial), and
 * raises PanoramaRead and PanoramaDeleted events.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface IPanoramaProvider
    {
        void Add(PanoramaData panorama);

        void Save(string file, PanoramaData panorama);

        void Delete(string file);

        event EventHandler<PanoramaReadEventArgs> PanoramaRead;

        event EventHandler<PanoramaDeletedEventArgs> PanoramaDeleted;
                
        bool IsUploaded(PanoramaData panorama);
        
        bool IsUploadedWithTrial(PanoramaData panorama);

        Task<bool> TrySaveImageToFileAsync(PanoramaData panorama, string saveFile, string panoramaFile);
        string GetViewLink(PanoramaData panorama);
        /// <summary>
        /// Progress is reported as a double here, unlike ReplaceAsync's ByteCountProgress.
        /// </summary>
        Task UploadAsync(string file, IProgress<double>? progress);
        Task DeleteFromCloudAsync(string file, PanoramaData panorama);
        /// <summary>
        /// Loaded panoramas are reported through the callback; the Task itself carries no result.
        /// </summary>
        Task LoadAllAsync(Action<PanoramaReadEventArgs> onPanoramaLoad);
        Task ReplaceAsync(string sourceFilename, Guid targetAccountGuid, IProgress<ByteCountProgress>? progress);
    }
}
