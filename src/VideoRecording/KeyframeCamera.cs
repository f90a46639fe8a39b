using GlmSharp;

namespace Eltador.VideoRecording
{
    /// <summary>
    /// Where a keyframe's camera stands and where it looks.
    /// </summary>
    public class KeyframeCamera
    {
        public KeyframeCamera(vec3 position, vec3 lookAt)
        {
            Position = position;
            LookAt = lookAt;
        }

        public vec3 Position { get; }

        public vec3 LookAt { get; }
    }
}
