/*
 * Creates a panorama from raw image bytes, stereo flag and camera.
 */
namespace Eltador.Panorama
{
    public interface IPanoramaCreator
    {
        void CreatePanorama(byte[] panoramaImage, string projectName, bool isStereo, PanoramaCameraParams camera);
    }
}
