/*
 * Wraps renderer video path parameters behind .NET-friendly properties. The duration is converted
 * between TimeSpan and float seconds, and the two flags pass straight through.
 * GetRenderingApiVidepPathParams returns the current parameters, including edits made through the
 * setters.
 */
using System;

using RenderingApiVideoPathParams = Eltador.RendererApi.VideoPathParams;

namespace Eltador.VideoRecording
{
    public class VideoPathProperties
    {
        private RenderingApiVideoPathParams _videoPathParams;

        public VideoPathProperties(RenderingApiVideoPathParams videoPathParams)
        {
            _videoPathParams = videoPathParams;
        }

        public TimeSpan TotalDuration
        {
            get => TimeSpan.FromSeconds(_videoPathParams.TotalDuration);
            // The duration is stored as single-precision seconds, so a 90-second span becomes 90f,
            // and fractions finer than float precision are lost.
            set => _videoPathParams.TotalDuration = (float)value.TotalSeconds;
        }

        public bool ShakyCam
        {
            get => _videoPathParams.ShakyCam;
            set => _videoPathParams.ShakyCam = value;
        }

        public bool EasingInOut
        {
            get => _videoPathParams.EasingInOut;
            set => _videoPathParams.EasingInOut = value;
        }

        public RenderingApiVideoPathParams GetRenderingApiVidepPathParams() => _videoPathParams;
    }
}
