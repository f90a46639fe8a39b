// Stand-in for the renderer's API (Eltador.RendererApi): the instance, its API scope and the sub-APIs.
using Eltador.RendererApi.DataModel;
using GlmSharp;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi
{
    public interface IEltadorInstance
    {
        event EventHandler EltadorStarted;
        event EventHandler EltadorStopped;
        bool IsRunning { get; }
        IEltadorApiScope BeginApiScope();
    }

    /// <summary>Access to the sub-APIs; each TryGet returns false while the renderer is not running.</summary>
    public interface IEltadorApiScope : IDisposable
    {
        bool TryGetCaptureApi(out IEltadorCaptureApi api);
        bool TryGetCameraApi(out IEltadorCameraApi api);
        bool TryGetSelectionApi(out IEltadorSelectionApi api);
        bool TryGetSettingsApi(out IEltadorSettingsApi api);
        bool TryGetPlaceholderApi(out IEltadorPlaceholderApi api);
        bool TryGetEntityGroupApi(out IEltadorEntityGroupApi api);
        bool TryGetAnnotationApi(out IEltadorAnnotationApi api);
        bool TryGetKeyboardInputApi(out IEltadorKeyboardInputApi api);
        bool TryGetSunAndLocationApi(out IEltadorSunAndLocationApi api);
        bool TryGetUtilitiesApi(out IEltadorUtilitiesApi api);
        bool TryGetWorldApi(out IEltadorWorldApi api);
        bool TryGetInteractionApi(out IEltadorInteractionApi api);
        /// <summary>Throws InvalidOperationException while the renderer is not running.</summary>
        IEltadorUtilitiesApi GetUtilitiesApi();
    }

    public interface IEltadorCaptureApi
    {
        EltadorResult ShowCaptureSafeFrame(bool show);
        /// <summary>Writes a JPEG to path, then calls onFinished with an EltadorResult code.</summary>
        EltadorResult StartScreenshotCapturing(string path, Action<int> onFinished);
    }

    public interface IEltadorCameraApi
    {
        EltadorResult GetCamera(out CameraParams camera);
        EltadorResult SubscribeToMovementModeChanged(Action<MovementMode> callback, out IDisposable subscription);
        /// <summary>Queues the camera; onFinished gets the outcome once it is set. Optional fields count only where ActiveFields names them.</summary>
        EltadorResult SetCamera(CameraParams camera, CameraTransitionFlags transitionFlags, Action<EltadorResult> onFinished);
        /// <summary>The callback gets each camera change, with ActiveFields naming the optional fields it carries.</summary>
        EltadorResult SubscribeToCameraChanged(Action<CameraParams> callback, out IDisposable subscription);
    }

    public delegate void EntitySelectionStatusChangeCallback(int modelId, int instanceId, EntitySelectionTargetType targetType, SelectionStatusChange statusChange, ref vec3 worldspacePosition);

    public interface IEltadorSelectionApi
    {
        EltadorResult DeactivateAllHoverEffects();
        EltadorResult GetSelectionModeEnabled(out bool enabled);
        EltadorResult SetSelectionModeEnabled(bool enabled);
        EltadorResult RegisterEntitySelectionStatusChangeCallback(EntitySelectionStatusChangeCallback callback, out IDisposable subscription);
    }

    public interface IEltadorAnnotationApi
    {
        EltadorResult RegisterAnnotationSelectionChangedCallback(Action<int, SelectionStatusChange> callback, out IDisposable subscription);
    }

    public interface IEltadorSettingsApi
    {
        EltadorResult SetSettingsValue(string name, string value);
    }

    public interface IEltadorPlaceholderApi
    {
        EltadorResult AddPlaceholderInstance(uint modelId, uint instanceId, PlaceholderTransformation transformation);
        /// <summary>results holds one result per input, in input order.</summary>
        EltadorResult AddPlaceholderInstances(IEnumerable<(ModelEntityId, PlaceholderTransformation)> instances, out IEnumerable<EltadorResult> results);
        EltadorResult GetPlaceholderTransformation(uint modelId, uint instanceId, out mat4 transformation);
        EltadorResult RemovePlaceholderInstance(uint modelId, uint instanceId);
        EltadorResult RemovePlaceholderModel(uint modelId);
        EltadorResult AddPlaceholderModel(uint modelId, PlaceholderData data);
    }

    public interface IEltadorEntityGroupApi
    {
        EltadorResult CreateEntityGroup(int groupId);
        EltadorResult RemoveEntityGroup(int groupId);
        EltadorResult AddModelInstanceToEntityGroup(int groupId, uint modelId, uint instanceId);
        EltadorResult RemoveModelInstanceFromEntityGroup(int groupId, uint modelId, uint instanceId);
        EltadorResult AddPlaceholderInstanceToEntityGroup(int groupId, uint modelId, uint instanceId);
        EltadorResult AddPlaceholderInstancesToEntityGroup(int groupId, IEnumerable<ModelEntityId> instances, out IEnumerable<EltadorResult> results);
        EltadorResult RemovePlaceholderInstanceFromEntityGroup(int groupId, uint modelId, uint instanceId);
    }

    public interface IEltadorKeyboardInputApi
    {
        EltadorResult SubscribeToKeyUpEvent(KeyScancode key, Action callback, out IDisposable subscription);
        EltadorResult SubscribeToKeyDownEvent(KeyScancode key, Action callback, out IDisposable subscription);
        EltadorResult SubscribeToInputDeviceChangedEvent(Action<EltadorInputDevice> callback, out IDisposable subscription);
        EltadorResult GetInputDevice(out EltadorInputDevice device);
    }

    public interface IEltadorSunAndLocationApi
    {
        EltadorResult GetDate(out TimeData date);
        EltadorResult SetFullDate(ref TimeData date);
        EltadorResult SetExplicitSun(ProjectLocation location, ExplicitSunPosition sun);
        EltadorResult SetProjectLocation(ProjectLocation location);
        /// <summary>Local date and time at the project location.</summary>
        EltadorResult SetDateAndTime(DateTime dateTime);
    }

    public interface IEltadorUtilitiesApi
    {
        bool TryConvertToPng(byte[] imageData, out byte[] pngData);
        VideoCheckResult CheckVideoTextureSupport(string videoPath);
        bool TryGenerateVideoThumbnail(string videoPath, string thumbnailPath);
        string GetVersion();
    }

    public interface IEltadorWorldApi
    {
        EltadorResult AddMaterial(int materialId, ref MaterialParameter material, ref TextureParams textures);
        EltadorResult CreateModelFromGeometry2(int modelId, ModelGeometry geometry);
        EltadorResult AddModelInstance(int modelId, int instanceId, ref ModelInstanceParams instance);
        EltadorResult RemoveModelInstance(int modelId, int instanceId);
        /// <summary>Applies the changes sent so far; onUpdated runs once they are applied.</summary>
        EltadorResult UpdateWorld(Action? onUpdated = null);
        EltadorResult WaitForNumFramesRendered(int frames);
    }

    public interface IEltadorInteractionApi
    {
        EltadorResult EnterSceneInteractionMode();
        EltadorResult LeaveSceneInteractionMode();
        EltadorResult LeaveMultiAssetPlacementMode();
    }
}
