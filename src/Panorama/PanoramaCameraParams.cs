/*
 * Serializable struct holding a camera position (x, y, z) and roll, pitch and yaw as floats.
 */
using System;

namespace Eltador.Panorama
{
    [Serializable]
    public struct PanoramaCameraParams
    {
        public float x;
        public float y;
        public float z;
        public float roll;
        public float pitch;
        public float yaw;
    }         
}
