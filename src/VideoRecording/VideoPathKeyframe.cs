using System;
using RenderingApiKeyframe = Eltador.RendererApi.Keyframe;

namespace Eltador.VideoRecording
{
    /// <summary>
    /// Wraps a renderer keyframe and maps the -1 marker in optional fields to null and back.
    /// </summary>
    public class VideoPathKeyframe
    {
        /// <summary>
        /// Marker for "not set", shared with the renderer. A real value of -1 cannot be stored,
        /// because it reads back as null.
        /// </summary>
        private const float InternalUnsetValue = -1f;

        private RenderingApiKeyframe _keyframe = RenderingApiKeyframe.Default;

        /// <summary>
        /// Index defaults to -1 here, while the parameterless constructor leaves it at 0.
        /// </summary>
        public VideoPathKeyframe(RenderingApiKeyframe keyframe, int index = -1)
        {
            _keyframe = keyframe;
            Index = index;
        }

        public VideoPathKeyframe()
        {
        }
        
        public int Index { get; private set; }

        /// <summary>
        /// This property retrieves the parameters affecting the position of the camera in a video. It does not include
        /// other information such as the field of view, the timestamp inside the video or the thumbnail.
        /// </summary>
        public KeyframeCamera CameraConfiguration
        {
            get => new KeyframeCamera(_keyframe.Position, _keyframe.LookAt);
            set
            {
                _keyframe.Position = value.Position;
                _keyframe.LookAt = value.LookAt;
            }
        }

        /// <summary>
        /// May contain a custom timestamp for this keyframe.
        /// </summary>
        public TimeSpan? Timestamp
        {
            // Stored as float seconds, so a value read back can differ slightly from the one set.
            get => _keyframe.Timestamp == InternalUnsetValue ? null : TimeSpan.FromSeconds(_keyframe.Timestamp);
            set => _keyframe.Timestamp = value.HasValue ? (float)value.Value.TotalSeconds : InternalUnsetValue;
        }

        /// <summary>
        /// Gets the effective timestamp for this keyframe.
        /// </summary>
        public TimeSpan EffectiveTimestamp => TimeSpan.FromSeconds(_keyframe.EffectiveTimestamp);

        /// <summary>
        /// May contain a custom time-of-day for this keyframe.
        /// </summary>
        public TimeSpan? TimeOfDay
        {
            get => GetTimeSpanFromTimeOfDayFloat(_keyframe.TimeOfDay);
            // Stored in hours as a float. Reading goes through the renderer's converter rather
            // than TimeSpan.FromHours.
            set => _keyframe.TimeOfDay = value.HasValue ? (float)value.Value.TotalHours : InternalUnsetValue;
        }

        /// <summary>
        /// Gets the effective time-of-day for this keyframe.
        /// </summary>
        public TimeSpan? EffectiveTimeOfDay => GetTimeSpanFromTimeOfDayFloat(_keyframe.EffectiveTimeOfDay);

        private static TimeSpan? GetTimeSpanFromTimeOfDayFloat(float timeOfDay) => timeOfDay == InternalUnsetValue ? null : Eltador.Renderer.RendererTimeConverter.ConvertFromHour(timeOfDay);

        public float? FieldOfView
        {
            get => _keyframe.FieldOfView == InternalUnsetValue ? null : _keyframe.FieldOfView;
            set => _keyframe.FieldOfView = value.HasValue ? value.Value : InternalUnsetValue;
        }

        public float EffectiveFieldOfView => _keyframe.EffectiveFieldOfView;

        public float? FocalDistance
        {
            get => _keyframe.FocalDistance == InternalUnsetValue ? null : _keyframe.FocalDistance;
            set => _keyframe.FocalDistance = value.HasValue ? value.Value : InternalUnsetValue;
        }

        public float EffectiveFocalDistance => _keyframe.EffectiveFocalDistance;

        public RenderingApiKeyframe GetRenderingApiKeyFrame() => _keyframe;
    }
}
