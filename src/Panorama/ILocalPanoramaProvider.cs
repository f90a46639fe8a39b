/*
 * Local panorama storage addressed by file strings: it lists files, asynchronously reads a whole
 * panorama, its metadata, thumbnail bytes or image bytes, and synchronously saves, deletes, adds
 * and checks whether a panorama exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface ILocalPanoramaProvider
    {
        ICollection<string> GetPanoramaFiles();

        Task<PanoramaData> ReadPanoramaAsync(string panoramaFile);

        Task<PanoramaData> ReadPanoramaMetaDataAsync(string panoramaFile);

        Task<byte[]> ReadPanoramaThumbnailAsync(string panoramaFile);

        Task<byte[]> ReadPanoramaImageAsync(string panoramaFile);

        void Save(string file, PanoramaData panorama);

        void Delete(string file);

        string Add(PanoramaData panorama);

        bool PanoramaExists(string file);
    }
}
