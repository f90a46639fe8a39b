// Stand-in for the renderer's API (Eltador.RendererApi): the static EltadorAPI class and its nested types.
using GlmSharp;

namespace Eltador.RendererApi
{
    public static class EltadorAPI
    {
        public struct CameraParams
        {
            /// <summary>Which of the optional fields below are set.</summary>
            [Flags]
            public enum Fields { TwoPoint = 1, Fov = 2, ProjectionType = 4 }

            public vec3 Position;
            public quat Orientation;
            public vec4 OrthoWindow;
            public ProjectionType ProjectionType;
            public Fields ActiveFields;
            public bool TwoPoint;
            /// <summary>Field of view in radians, of the kind FovType names.</summary>
            public float Fov;
            public FovType FovType;
            /// <summary>Viewport size in pixels.</summary>
            public vec2 Resolution;
            public CameraFlags Flags;

            /// <summary>A copy with the given flags cleared.</summary>
            public CameraParams WithoutFields(CameraFlags flags)
            {
                var copy = this;
                copy.Flags &= ~flags;
                return copy;
            }
        }

        /// <summary>The ActiveFields bits that a camera change reports.</summary>
        public static class CameraParamsChangedField
        {
            public const CameraParams.Fields ProjectionType = CameraParams.Fields.ProjectionType;
        }

        [Flags]
        public enum CameraFlags { Reverb = 1, PhotoCapture = 2, DisableLink = 4, VideoCapture = 8 }

        public enum ProjectionType { Perspective, Orthographic }

        public enum FovType { Horizontal, Vertical }

        public enum MovementMode { Fly, Walking }

        public enum SunMode
        {
            GEOGRAPHIC, CALCULATE_FROM_TIMEDATE = GEOGRAPHIC,
            VECTOR, EXPLICIT_VECTOR = VECTOR
        }

        /// <summary>
        /// Date, place and sun of the scene. GEOGRAPHIC uses latitude and longitude (degrees, as ProjectLocation), date,
        /// hour (local, fractional) and diffHoursToGMT; VECTOR uses the sun direction sunX/Y/Z.
        /// </summary>
        public struct TimeData
        {
            public SunMode sunMode;
            public float latitude, longitude;
            public int year, month, day;
            public float hour, diffHoursToGMT;
            public float sunX, sunY, sunZ;
        }

        public enum PlaceholderTransformationOperationChange { Started, Finished }

        /// <summary>Reports progress from 0 to 1.</summary>
        public delegate void EltadorCallbackProcProgress(float progress);
    }
}
