// Stand-in for the renderer's API (Eltador.RendererApi): result codes, ids, enums and plain data types.
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>Names from several API versions share values, so success is 0 under every name.</summary>
    public enum EltadorResult
    {
        Success = 0, Ok = 0, Succeed = 0, ELTADOR_SUCCESS = 0,
        Error, TimedOut, NO_DOCUMENT_OPEN, InputMovementError, EntityGroupPartiallyUpdated, ELTADOR_OPERATION_CANCELED
    }

    [Flags]
    public enum CameraTransitionFlags { None = 0, Default = None, DisableTransition = 1, ApplyReverb = 2 }

    /// <summary>Names from several API versions share values, so ids of one kind compare equal.</summary>
    public enum SceneEntityType
    {
        Model = 0, Entity = 0, ModelEntity = 0, SCENE_ENTITY_INSTANCE = 0, Asset = 0,
        Placeholder = 1, PlaceholderEntity = 1
    }

    public readonly record struct ModelEntityId(uint ModelId, uint InstanceId);

    /// <summary>RotationScale: nine values, column-major 3x3; Translation: x, y, z.</summary>
    public struct PlaceholderTransformation
    {
        public float[] RotationScale { get; init; }
        public float[] Translation { get; init; }
    }

    public struct ModelInstanceParams
    {
        public mat4 Transformation;
        public static ModelInstanceParams FromMatrix(mat4 matrix) => new() { Transformation = matrix };
    }

    /// <summary>Latitude, longitude and north angle in degrees; time zone in hours from GMT.</summary>
    public class ProjectLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double NorthAngle { get; set; }
        public double TimeZone { get; set; }
    }

    /// <summary>Sun direction by altitude over the horizon and azimuth clockwise from north, in degrees.</summary>
    public class ExplicitSunPosition
    {
        public double Altitude { get; set; }
        public double Azimuth { get; set; }

        /// <summary>
        /// Unit vector towards the sun; z is up and the project's north is +y turned counterclockwise
        /// by northAngle (degrees). With northAngle 0, azimuth 90 points along +x.
        /// </summary>
        public vec3 ToSunVector(double northAngle)
        {
            var alt = Math.PI / 180 * Altitude;
            var turn = Math.PI / 180 * (northAngle - Azimuth);
            return new((float)(-Math.Cos(alt) * Math.Sin(turn)), (float)(Math.Cos(alt) * Math.Cos(turn)), (float)Math.Sin(alt));
        }
    }

    public struct SceneTimeParams
    {
        public EltadorAPI.SunMode SunMode;
        public float SunX, SunY, SunZ;
        public int Year, Month, Day;
        public float Hour;
    }

    /// <summary>A video path keyframe; -1 marks an unset value. Effective values are what the path uses.</summary>
    public struct Keyframe
    {
        public vec3 Position, LookAt;
        public float Timestamp, EffectiveTimestamp, TimeOfDay, EffectiveTimeOfDay;
        public float FieldOfView, EffectiveFieldOfView, FocalDistance, EffectiveFocalDistance;

        public static Keyframe Default => new()
        {
            Timestamp = -1, EffectiveTimestamp = -1, TimeOfDay = -1, EffectiveTimeOfDay = -1,
            FieldOfView = -1, EffectiveFieldOfView = -1, FocalDistance = -1, EffectiveFocalDistance = -1
        };
    }

    /// <summary>Video path properties; TotalDuration in seconds.</summary>
    public struct VideoPathParams
    {
        public float TotalDuration;
        public bool ShakyCam, EasingInOut;
    }

    public enum KeyScancode
    {
        KeyEscape, KeyGrave, Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9, KeyMinus, KeyEquals, KeyBackspace,
        KeyQ, KeyW, KeyE, KeyR, KeyT, KeyY, KeyU, KeyI, KeyO, KeyP, KeyA, KeyS, KeyD, KeyF, KeyG, KeyH, KeyJ, KeyK, KeyL,
        KeyZ, KeyX, KeyC, KeyV, KeyB, KeyN, KeyM,
        KeyF1, KeyF2, KeyF3, KeyF4, KeyF5, KeyF6, KeyF7, KeyF8, KeyF9, KeyF10, KeyF11, KeyF12,
        KeyNumpad0, KeyNumpad1, KeyNumpad2, KeyNumpad3, KeyNumpad4, KeyNumpad5, KeyNumpad6, KeyNumpad7, KeyNumpad8, KeyNumpad9,
        KeyNumpadDecimal, KeyNumpadEnter, KeyTab, KeyReturn, KeySpace,
        KeyLeftControl, KeyLeftAlt, KeyLeftShift, KeyRightControl, KeyRightAlt, KeyRightShift,
        KeyHome, KeyEnd, KeyUp, KeyLeft, KeyRight, KeyDown, KeyPageUp, KeyPageDown, KeyInsert, KeyDelete
    }

    public enum EltadorInputDevice { MouseAndKeyboard, Gamepad, SpaceMouse }

    public enum EntitySelectionTargetType { GEOMETRY }

    public enum SelectionStatusChange { Select, Hover, Deselect }

    public enum StandaloneMode { Executable, Web }

    public enum VideoCheckResult { VideoIsValid, FileNotFound, FormatNotSupported }
}
