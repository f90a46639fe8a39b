// Stand-in for the renderer itself (Eltador.RendererApi): one in-process instance that keeps what it is sent and answers from it.
using System.Runtime.CompilerServices;
using Eltador.RendererApi.DataModel;
using GlmSharp;
using SkiaSharp;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi
{
    /// <summary>
    /// The instance, its API scope (BeginApiScope returns the renderer itself) and every sub-API. Start
    /// begins a new session: scene, settings, modes and subscriptions are cleared; camera, sun, date,
    /// location, input device and video path stay. The public Raise/Change/Press methods play the user.
    /// </summary>
    public class StandInRenderer : IEltadorInstance, IEltadorApiScope, IEltadorCaptureApi, IEltadorCameraApi,
        IEltadorSelectionApi, IEltadorAnnotationApi, IEltadorSettingsApi, IEltadorPlaceholderApi, IEltadorEntityGroupApi,
        IEltadorKeyboardInputApi, IEltadorSunAndLocationApi, IEltadorUtilitiesApi, IEltadorWorldApi, IEltadorInteractionApi
    {
        private const EltadorResult Success = EltadorResult.Success, Error = EltadorResult.Error;
        private static readonly string[] VideoExtensions = [".mp4", ".mov", ".avi", ".mkv", ".webm", ".wmv"];

        private readonly Callbacks<Action<MovementMode>> _movementModeCallbacks = new();
        private readonly Callbacks<Action<CameraParams>> _cameraCallbacks = new();
        private readonly Callbacks<EntitySelectionStatusChangeCallback> _entitySelectionCallbacks = new();
        private readonly Callbacks<Action<int, SelectionStatusChange>> _annotationCallbacks = new();
        private readonly Callbacks<(KeyScancode Key, bool Down, Action Callback)> _keyCallbacks = new();
        private readonly Callbacks<Action<EltadorInputDevice>> _inputDeviceCallbacks = new();
        private readonly Dictionary<string, string> _settings = new();
        private readonly Dictionary<int, HashSet<(SceneEntityType Type, ModelEntityId Id)>> _entityGroups = new();
        private readonly Dictionary<uint, PlaceholderData> _placeholderModels = new();
        private readonly Dictionary<ModelEntityId, PlaceholderTransformation> _placeholderInstances = new();
        private readonly Dictionary<int, (MaterialParameter Material, TextureParams Textures)> _materials = new();
        private readonly Dictionary<int, ModelGeometry> _models = new();
        private readonly Dictionary<ModelEntityId, ModelInstanceParams> _modelInstances = new();
        private CameraParams? _camera;
        private TimeData _date;
        private bool _dateSet;

        public event EventHandler? EltadorStarted;
        public event EventHandler? EltadorStopped;

        public bool IsRunning { get; private set; }
        public IReadOnlyDictionary<string, string> Settings => _settings;
        public IReadOnlyDictionary<int, HashSet<(SceneEntityType Type, ModelEntityId Id)>> EntityGroups => _entityGroups;
        public IReadOnlyDictionary<uint, PlaceholderData> PlaceholderModels => _placeholderModels;
        public IReadOnlyDictionary<ModelEntityId, PlaceholderTransformation> PlaceholderInstances => _placeholderInstances;
        public IReadOnlyDictionary<int, (MaterialParameter Material, TextureParams Textures)> Materials => _materials;
        public IReadOnlyDictionary<int, ModelGeometry> Models => _models;
        public IReadOnlyDictionary<ModelEntityId, ModelInstanceParams> ModelInstances => _modelInstances;
        public bool SafeFrameVisible { get; private set; }
        /// <summary>The transition flags of the last camera set through the API.</summary>
        public CameraTransitionFlags LastCameraTransitionFlags { get; private set; }
        public bool SelectionModeEnabled { get; private set; }
        public bool IsInSceneInteractionMode { get; private set; }
        public int HoverEffectsDeactivated { get; private set; }
        public int WorldUpdates { get; private set; }
        public EltadorInputDevice InputDevice { get; private set; }
        public ProjectLocation? Location { get; private set; }
        /// <summary>The explicit sun in force, if the last sun call set one.</summary>
        public ExplicitSunPosition? ExplicitSun { get; private set; }
        /// <summary>The video path, kept for the video editor.</summary>
        public List<Keyframe> VideoPathKeyframes { get; } = new();
        public VideoPathParams VideoPathParams { get; set; }

        public void Start()
        {
            if (IsRunning) return;
            _movementModeCallbacks.Clear(); _cameraCallbacks.Clear(); _entitySelectionCallbacks.Clear(); _annotationCallbacks.Clear();
            _keyCallbacks.Clear(); _inputDeviceCallbacks.Clear();
            _settings.Clear(); _entityGroups.Clear(); _placeholderModels.Clear(); _placeholderInstances.Clear();
            _materials.Clear(); _models.Clear(); _modelInstances.Clear();
            SafeFrameVisible = SelectionModeEnabled = IsInSceneInteractionMode = false;
            IsRunning = true;
            EltadorStarted?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            if (!IsRunning) return;
            IsRunning = false;
            EltadorStopped?.Invoke(this, EventArgs.Empty);
        }

        public IEltadorApiScope BeginApiScope() => this;

        public void Dispose() { }

        public bool TryGetCaptureApi(out IEltadorCaptureApi api) { api = this; return IsRunning; }
        public bool TryGetCameraApi(out IEltadorCameraApi api) { api = this; return IsRunning; }
        public bool TryGetSelectionApi(out IEltadorSelectionApi api) { api = this; return IsRunning; }
        public bool TryGetSettingsApi(out IEltadorSettingsApi api) { api = this; return IsRunning; }
        public bool TryGetPlaceholderApi(out IEltadorPlaceholderApi api) { api = this; return IsRunning; }
        public bool TryGetEntityGroupApi(out IEltadorEntityGroupApi api) { api = this; return IsRunning; }
        public bool TryGetAnnotationApi(out IEltadorAnnotationApi api) { api = this; return IsRunning; }
        public bool TryGetKeyboardInputApi(out IEltadorKeyboardInputApi api) { api = this; return IsRunning; }
        public bool TryGetSunAndLocationApi(out IEltadorSunAndLocationApi api) { api = this; return IsRunning; }
        public bool TryGetUtilitiesApi(out IEltadorUtilitiesApi api) { api = this; return IsRunning; }
        public bool TryGetWorldApi(out IEltadorWorldApi api) { api = this; return IsRunning; }
        public bool TryGetInteractionApi(out IEltadorInteractionApi api) { api = this; return IsRunning; }
        public IEltadorUtilitiesApi GetUtilitiesApi() => IsRunning ? this : throw new InvalidOperationException("The renderer is not running.");

        // Capture
        public EltadorResult ShowCaptureSafeFrame(bool show) { SafeFrameVisible = show; return Success; }

        public EltadorResult StartScreenshotCapturing(string path, Action<int> onFinished)
        {
            var result = Success;
            try { WriteJpeg(path, ScreenshotSize()); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException) { result = Error; }
            onFinished((int)result);
            return Success;
        }

        // Camera
        /// <summary>Error until a camera was set.</summary>
        public EltadorResult GetCamera(out CameraParams camera)
        {
            camera = _camera.GetValueOrDefault();
            return _camera.HasValue ? Success : Error;
        }

        public EltadorResult SubscribeToMovementModeChanged(Action<MovementMode> callback, out IDisposable subscription)
        {
            subscription = _movementModeCallbacks.Add(callback);
            return Success;
        }

        /// <summary>Sets the camera at once: position, orientation and ortho window always, the optional fields ActiveFields names.</summary>
        public EltadorResult SetCamera(CameraParams camera, CameraTransitionFlags transitionFlags, Action<EltadorResult> onFinished)
        {
            var current = _camera.GetValueOrDefault();
            (current.Position, current.Orientation, current.OrthoWindow) = (camera.Position, camera.Orientation, camera.OrthoWindow);
            if (camera.ActiveFields.HasFlag(CameraParams.Fields.TwoPoint)) current.TwoPoint = camera.TwoPoint;
            if (camera.ActiveFields.HasFlag(CameraParams.Fields.Fov)) (current.Fov, current.FovType) = (camera.Fov, camera.FovType);
            if (camera.ActiveFields.HasFlag(CameraParams.Fields.ProjectionType)) current.ProjectionType = camera.ProjectionType;
            current.ActiveFields |= camera.ActiveFields;
            _camera = current;
            LastCameraTransitionFlags = transitionFlags;
            foreach (var callback in _cameraCallbacks.Snapshot()) callback(camera);
            onFinished(Success);
            return Success;
        }

        public EltadorResult SubscribeToCameraChanged(Action<CameraParams> callback, out IDisposable subscription)
        {
            subscription = _cameraCallbacks.Add(callback);
            return Success;
        }

        /// <summary>Plays the user moving the camera or resizing the viewport; the change is reported as given.</summary>
        public void SetCamera(CameraParams camera)
        {
            _camera = camera;
            foreach (var callback in _cameraCallbacks.Snapshot()) callback(camera);
        }

        public void ChangeMovementMode(MovementMode mode)
        {
            foreach (var callback in _movementModeCallbacks.Snapshot()) callback(mode);
        }

        // Selection and annotations
        public EltadorResult DeactivateAllHoverEffects() { HoverEffectsDeactivated++; return Success; }
        public EltadorResult GetSelectionModeEnabled(out bool enabled) { enabled = SelectionModeEnabled; return Success; }
        public EltadorResult SetSelectionModeEnabled(bool enabled) { SelectionModeEnabled = enabled; return Success; }

        public EltadorResult RegisterEntitySelectionStatusChangeCallback(EntitySelectionStatusChangeCallback callback, out IDisposable subscription)
        {
            subscription = _entitySelectionCallbacks.Add(callback);
            return Success;
        }

        public EltadorResult RegisterAnnotationSelectionChangedCallback(Action<int, SelectionStatusChange> callback, out IDisposable subscription)
        {
            subscription = _annotationCallbacks.Add(callback);
            return Success;
        }

        /// <summary>Plays the user selecting or hovering an entity; modelId -1 means none.</summary>
        public void RaiseEntitySelectionStatusChange(int modelId, int instanceId, EntitySelectionTargetType targetType, SelectionStatusChange statusChange, vec3 worldspacePosition)
        {
            foreach (var callback in _entitySelectionCallbacks.Snapshot())
            {
                var position = worldspacePosition;
                callback(modelId, instanceId, targetType, statusChange, ref position);
            }
        }

        public void RaiseAnnotationSelectionChanged(int annotationId, SelectionStatusChange statusChange)
        {
            foreach (var callback in _annotationCallbacks.Snapshot()) callback(annotationId, statusChange);
        }

        // Settings
        public EltadorResult SetSettingsValue(string name, string value) { _settings[name] = value; return Success; }

        // Placeholders
        /// <summary>Sends a placeholder model; instances can only be added for models sent so.</summary>
        public EltadorResult AddPlaceholderModel(uint modelId, PlaceholderData data) { _placeholderModels[modelId] = data; return Success; }

        public EltadorResult AddPlaceholderInstance(uint modelId, uint instanceId, PlaceholderTransformation transformation)
            => AddPlaceholder(new(modelId, instanceId), transformation);

        public EltadorResult AddPlaceholderInstances(IEnumerable<(ModelEntityId, PlaceholderTransformation)> instances, out IEnumerable<EltadorResult> results)
        {
            var all = instances.Select(i => AddPlaceholder(i.Item1, i.Item2)).ToArray();
            results = all;
            return all.All(r => r == Success) ? Success : Error;
        }

        private EltadorResult AddPlaceholder(ModelEntityId id, PlaceholderTransformation t)
        {
            if (!_placeholderModels.ContainsKey(id.ModelId) || t.RotationScale is not { Length: 9 } || t.Translation is not { Length: 3 })
                return Error;
            return _placeholderInstances.TryAdd(id, t) ? Success : Error;
        }

        public EltadorResult GetPlaceholderTransformation(uint modelId, uint instanceId, out mat4 transformation)
        {
            transformation = default;
            if (!_placeholderInstances.TryGetValue(new(modelId, instanceId), out var t)) return Error;
            var (r, p) = (t.RotationScale, t.Translation);
            transformation = new mat4
            {
                m00 = r[0], m01 = r[1], m02 = r[2], m10 = r[3], m11 = r[4], m12 = r[5],
                m20 = r[6], m21 = r[7], m22 = r[8], m30 = p[0], m31 = p[1], m32 = p[2], m33 = 1
            };
            return Success;
        }

        public EltadorResult RemovePlaceholderInstance(uint modelId, uint instanceId)
            => RemoveInstance(_placeholderInstances, SceneEntityType.Placeholder, new(modelId, instanceId));

        /// <summary>Removes the model with its instances.</summary>
        public EltadorResult RemovePlaceholderModel(uint modelId)
        {
            foreach (var id in _placeholderInstances.Keys.Where(i => i.ModelId == modelId).ToArray())
                RemoveInstance(_placeholderInstances, SceneEntityType.Placeholder, id);
            return _placeholderModels.Remove(modelId) ? Success : Error;
        }

        private EltadorResult RemoveInstance<T>(Dictionary<ModelEntityId, T> instances, SceneEntityType type, ModelEntityId id)
        {
            foreach (var group in _entityGroups.Values) group.Remove((type, id));
            return instances.Remove(id) ? Success : Error;
        }

        // Entity groups: members need not exist; adding to or removing from a missing group fails.
        public EltadorResult CreateEntityGroup(int groupId) => _entityGroups.TryAdd(groupId, new()) ? Success : Error;
        public EltadorResult RemoveEntityGroup(int groupId) => _entityGroups.Remove(groupId) ? Success : Error;
        public EltadorResult AddModelInstanceToEntityGroup(int groupId, uint modelId, uint instanceId) => Group(groupId, SceneEntityType.Model, new(modelId, instanceId), true);
        public EltadorResult RemoveModelInstanceFromEntityGroup(int groupId, uint modelId, uint instanceId) => Group(groupId, SceneEntityType.Model, new(modelId, instanceId), false);
        public EltadorResult AddPlaceholderInstanceToEntityGroup(int groupId, uint modelId, uint instanceId) => Group(groupId, SceneEntityType.Placeholder, new(modelId, instanceId), true);
        public EltadorResult RemovePlaceholderInstanceFromEntityGroup(int groupId, uint modelId, uint instanceId) => Group(groupId, SceneEntityType.Placeholder, new(modelId, instanceId), false);

        public EltadorResult AddPlaceholderInstancesToEntityGroup(int groupId, IEnumerable<ModelEntityId> instances, out IEnumerable<EltadorResult> results)
        {
            var all = instances.Select(id => Group(groupId, SceneEntityType.Placeholder, id, true)).ToArray();
            results = all;
            return all.All(r => r == Success) ? Success : Error;
        }

        private EltadorResult Group(int groupId, SceneEntityType type, ModelEntityId id, bool add)
        {
            if (!_entityGroups.TryGetValue(groupId, out var members)) return Error;
            if (add) members.Add((type, id)); else members.Remove((type, id));
            return Success;
        }

        // Keyboard and input device
        public EltadorResult SubscribeToKeyUpEvent(KeyScancode key, Action callback, out IDisposable subscription)
        {
            subscription = _keyCallbacks.Add((key, false, callback));
            return Success;
        }

        public EltadorResult SubscribeToKeyDownEvent(KeyScancode key, Action callback, out IDisposable subscription)
        {
            subscription = _keyCallbacks.Add((key, true, callback));
            return Success;
        }

        public EltadorResult SubscribeToInputDeviceChangedEvent(Action<EltadorInputDevice> callback, out IDisposable subscription)
        {
            subscription = _inputDeviceCallbacks.Add(callback);
            return Success;
        }

        public EltadorResult GetInputDevice(out EltadorInputDevice device) { device = InputDevice; return Success; }

        public void PressKey(KeyScancode key) => RaiseKey(key, true);
        public void ReleaseKey(KeyScancode key) => RaiseKey(key, false);

        private void RaiseKey(KeyScancode key, bool down)
        {
            foreach (var k in _keyCallbacks.Snapshot())
                if (k.Key == key && k.Down == down) k.Callback();
        }

        public void ChangeInputDevice(EltadorInputDevice device)
        {
            InputDevice = device;
            foreach (var callback in _inputDeviceCallbacks.Snapshot()) callback(device);
        }

        // Sun, date and location
        /// <summary>Error until a date, a full date or an explicit sun was set.</summary>
        public EltadorResult GetDate(out TimeData date) { date = _date; return _dateSet ? Success : Error; }

        public EltadorResult SetFullDate(ref TimeData date) { (_date, _dateSet, ExplicitSun) = (date, true, null); return Success; }

        public EltadorResult SetExplicitSun(ProjectLocation location, ExplicitSunPosition sun)
        {
            SetProjectLocation(location);
            ExplicitSun = sun;
            var v = sun.ToSunVector(location.NorthAngle);
            (_date.sunMode, _date.sunX, _date.sunY, _date.sunZ, _dateSet) = (SunMode.VECTOR, v.x, v.y, v.z, true);
            return Success;
        }

        public EltadorResult SetProjectLocation(ProjectLocation location)
        {
            (Location, ExplicitSun, _date.sunMode) = (location, null, SunMode.GEOGRAPHIC);
            _date.latitude = (float)location.Latitude;
            _date.longitude = (float)location.Longitude;
            _date.diffHoursToGMT = (float)location.TimeZone;
            return Success;
        }

        public EltadorResult SetDateAndTime(DateTime dateTime)
        {
            (ExplicitSun, _date.sunMode, _date.year, _date.month, _date.day) = (null, SunMode.GEOGRAPHIC, dateTime.Year, dateTime.Month, dateTime.Day);
            _date.hour = (float)dateTime.TimeOfDay.TotalHours;
            _dateSet = true;
            return Success;
        }

        // Utilities
        /// <summary>Decodes what SkiaSharp can, else an uncompressed true-color TGA; false for anything else.</summary>
        public bool TryConvertToPng(byte[] imageData, out byte[] pngData)
        {
            using var data = SKData.CreateCopy(imageData);
            using var codec = SKCodec.Create(data);
            using var bitmap = codec == null ? ReadTga(imageData) : SKBitmap.Decode(codec);
            using var png = bitmap?.Encode(SKEncodedImageFormat.Png, 100);
            pngData = png?.ToArray() ?? [];
            return png != null;
        }

        /// <summary>
        /// TGA image type 2 without colour map, 24 or 32 bits per pixel in BGR(A) order after the
        /// 18-byte header and the id field; rows run bottom-up unless bit 5 of the descriptor is set.
        /// </summary>
        private static SKBitmap? ReadTga(byte[] d)
        {
            if (d.Length < 18 || d[1] != 0 || d[2] != 2 || d[16] is not (24 or 32)) return null;
            int width = d[12] | d[13] << 8, height = d[14] | d[15] << 8, size = d[16] / 8, start = 18 + d[0];
            if (width == 0 || height == 0 || d.Length < start + width * height * size) return null;
            var bitmap = new SKBitmap(width, height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
            for (var y = 0; y < height; y++)
            {
                var row = start + ((d[17] & 0x20) != 0 ? y : height - 1 - y) * width * size;
                for (var x = 0; x < width; x++)
                {
                    var i = row + x * size;
                    bitmap.SetPixel(x, y, new SKColor(d[i + 2], d[i + 1], d[i], size == 4 ? d[i + 3] : (byte)255));
                }
            }
            return bitmap;
        }

        /// <summary>Valid when the file exists and has a known video extension.</summary>
        public VideoCheckResult CheckVideoTextureSupport(string videoPath)
            => !File.Exists(videoPath) ? VideoCheckResult.FileNotFound
                : VideoExtensions.Contains(Path.GetExtension(videoPath).ToLowerInvariant()) ? VideoCheckResult.VideoIsValid
                : VideoCheckResult.FormatNotSupported;

        public bool TryGenerateVideoThumbnail(string videoPath, string thumbnailPath)
        {
            if (CheckVideoTextureSupport(videoPath) != VideoCheckResult.VideoIsValid) return false;
            WriteJpeg(thumbnailPath, (160, 90));
            return true;
        }

        public string GetVersion() => typeof(StandInRenderer).Assembly.GetName().Version!.ToString();

        /// <summary>
        /// The size the screenshot settings sent ask for (a preset, the custom size, or the window's for
        /// WINDOW and before any was sent); 160x90 while that size is unknown.
        /// </summary>
        private (int Width, int Height) ScreenshotSize()
        {
            var window = _camera.GetValueOrDefault().Resolution;
            var (width, height) = _settings.GetValueOrDefault("ScreenshotResolution") switch
            {
                "1" => (1024, 1024), "2" => (1280, 720), "3" => (1920, 1080), "4" => (3840, 2160),
                "5" => (int.Parse(_settings.GetValueOrDefault("ScreenshotResolutionX", "0")), int.Parse(_settings.GetValueOrDefault("ScreenshotResolutionY", "0"))),
                _ => ((int)window.x, (int)window.y),
            };
            return width > 0 && height > 0 ? (width, height) : (160, 90);
        }

        private static void WriteJpeg(string path, (int Width, int Height) size)
        {
            using var bitmap = new SKBitmap(size.Width, size.Height);
            bitmap.Erase(SKColors.Gray);
            using var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 80);
            File.WriteAllBytes(path, jpeg.ToArray());
        }

        // World
        public EltadorResult AddMaterial(int materialId, ref MaterialParameter material, ref TextureParams textures)
        {
            _materials[materialId] = (material, textures);
            return Success;
        }

        public EltadorResult CreateModelFromGeometry2(int modelId, ModelGeometry geometry) => _models.TryAdd(modelId, geometry) ? Success : Error;

        /// <summary>Fails for an unknown model or a taken instance id.</summary>
        public EltadorResult AddModelInstance(int modelId, int instanceId, ref ModelInstanceParams instance)
            => _models.ContainsKey(modelId) && _modelInstances.TryAdd(new((uint)modelId, (uint)instanceId), instance) ? Success : Error;

        public EltadorResult RemoveModelInstance(int modelId, int instanceId)
            => RemoveInstance(_modelInstances, SceneEntityType.Model, new((uint)modelId, (uint)instanceId));

        public EltadorResult UpdateWorld(Action? onUpdated = null)
        {
            WorldUpdates++;
            onUpdated?.Invoke();
            return Success;
        }

        /// <summary>Frames are not drawn here, so there is nothing to wait for.</summary>
        public EltadorResult WaitForNumFramesRendered(int frames) => Success;

        // Interaction
        public EltadorResult EnterSceneInteractionMode() { IsInSceneInteractionMode = true; return Success; }
        public EltadorResult LeaveSceneInteractionMode() { IsInSceneInteractionMode = false; return Success; }
        /// <summary>Multi-asset placement is never entered here, so leaving it changes nothing.</summary>
        public EltadorResult LeaveMultiAssetPlacementMode() => Success;

        /// <summary>Callbacks of one kind; each subscription removes its own entry, once.</summary>
        private sealed class Callbacks<T>
        {
            private readonly List<StrongBox<T>> _items = new();

            public IDisposable Add(T item)
            {
                var entry = new StrongBox<T>(item);
                lock (_items) _items.Add(entry);
                return new Subscription(() => { lock (_items) _items.Remove(entry); });
            }

            public T[] Snapshot() { lock (_items) return _items.Select(e => e.Value!).ToArray(); }
            public void Clear() { lock (_items) _items.Clear(); }
        }

        private sealed class Subscription(Action end) : IDisposable
        {
            private Action? _end = end;
            public void Dispose() => Interlocked.Exchange(ref _end, null)?.Invoke();
        }
    }
}
