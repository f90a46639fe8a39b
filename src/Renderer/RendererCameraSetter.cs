using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.Renderer;

/// <summary>
/// Sets the renderer camera through its camera API. While aggregation contexts are open, sets are collected and the
/// last one is sent, with its flags, when the last open context is disposed; every context then completes with the
/// renderer's result (Complete when nothing was set). Without the renderer a set fails.
/// </summary>
public class RendererCameraSetter : IRendererCameraSetter
{
    private readonly IEltadorInstance _instance;
    private readonly object _lock = new();
    private readonly List<TaskCompletionSource<SetCameraResult>> _waiting = new();
    private int _openContexts;
    private (EltadorAPI.CameraParams Camera, CameraTransitionFlags Flags)? _pending;

    public RendererCameraSetter(IEltadorInstance instance)
    {
        _instance = instance;
    }

    /// <summary>The camera API takes the full orientation, so any camera can be set while the renderer runs.</summary>
    public bool CanSetFullPositionAndOrientation(EltadorAPI.CameraParams camera)
    {
        using var scope = _instance.BeginApiScope();
        return scope.TryGetCameraApi(out _);
    }

    public void Set(EltadorAPI.CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.None)
    {
        lock (_lock)
        {
            if (_openContexts > 0)
            {
                _pending = (camera, transitionFlags);
                return;
            }
        }
        Send(camera, transitionFlags, _ => { });
    }

    public Task<SetCameraResult> SetAsync(EltadorAPI.CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.None)
    {
        using var context = OpenCameraAggregationContext();
        Set(camera, transitionFlags);
        return context.CameraResultTask;
    }

    /// <summary>Keeps position, view direction and orthographic window; does nothing without a current camera.</summary>
    public void StripRollFromCurrentCamera(CameraTransitionFlags transitionFlags = CameraTransitionFlags.None)
    {
        EltadorAPI.CameraParams camera;
        using (var scope = _instance.BeginApiScope())
        {
            if (!scope.TryGetCameraApi(out var cameraApi) || cameraApi.GetCamera(out camera) != EltadorResult.Success)
                return;
        }
        Set(new EltadorAPI.CameraParams
        {
            Position = camera.Position,
            Orientation = (quat)Calculator.RemoveRoll((dquat)camera.Orientation),
            OrthoWindow = camera.OrthoWindow,
        }, transitionFlags);
    }

    public ICameraAggregationContext OpenCameraAggregationContext()
    {
        lock (_lock) _openContexts++;
        return new AggregationContext(this);
    }

    private void Close(TaskCompletionSource<SetCameraResult> result)
    {
        (EltadorAPI.CameraParams Camera, CameraTransitionFlags Flags)? pending;
        TaskCompletionSource<SetCameraResult>[] waiting;
        lock (_lock)
        {
            _waiting.Add(result);
            if (--_openContexts > 0)
                return;
            (pending, _pending) = (_pending, null);
            waiting = _waiting.ToArray();
            _waiting.Clear();
        }

        void Complete(SetCameraResult r) => Array.ForEach(waiting, w => w.TrySetResult(r));
        if (pending is { } set)
            Send(set.Camera, set.Flags, Complete);
        else
            Complete(SetCameraResult.Complete);
    }

    private void Send(EltadorAPI.CameraParams camera, CameraTransitionFlags transitionFlags, Action<SetCameraResult> onFinished)
    {
        using var scope = _instance.BeginApiScope();
        if (!scope.TryGetCameraApi(out var cameraApi) ||
            cameraApi.SetCamera(camera, transitionFlags, r => onFinished(r == EltadorResult.Success ? SetCameraResult.Complete : SetCameraResult.Failed)) != EltadorResult.Success)
            onFinished(SetCameraResult.Failed);
    }

    private sealed class AggregationContext(RendererCameraSetter owner) : ICameraAggregationContext
    {
        private readonly TaskCompletionSource<SetCameraResult> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private int _disposed;

        public Task<SetCameraResult> CameraResultTask => _result.Task;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 0)
                owner.Close(_result);
        }
    }
}
