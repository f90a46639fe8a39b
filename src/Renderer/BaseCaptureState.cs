namespace Eltador.Renderer;

/// <summary>
/// A capture mode over the shared <see cref="IApiCaptureState"/> lock: available while the lock is free,
/// running while the lock holds this mode. While running, a keep-alive scope delays the shutdown.
/// </summary>
public abstract class BaseCaptureState : ObservableObject, ICaptureState
{
    private readonly IApiCaptureState _apiCaptureState;
    private readonly IShutdownManager _shutdownManager;
    private readonly CaptureStates _captureState;
    private IDisposable? _keepAliveScope;

    protected BaseCaptureState(IApiCaptureState apiCaptureState, IShutdownManager shutdownManager, CaptureStates captureState)
    {
        _apiCaptureState = apiCaptureState;
        _shutdownManager = shutdownManager;
        _captureState = captureState;

        _apiCaptureState.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IApiCaptureState.IsAvailable))
                RaisePropertyChanged(nameof(IsAvailable));
            else if (e.PropertyName == nameof(IApiCaptureState.State))
                RaisePropertyChanged(nameof(IsRunning));
        };
    }

    public bool IsAvailable => _apiCaptureState.IsAvailable;

    public bool IsRunning => _apiCaptureState.State == _captureState;

    /// <summary>
    /// Throws <see cref="CaptureStateCouldNotOccupyException"/> while another capture holds the lock. If no
    /// keep-alive scope can be begun (shutdown requested), the lock is released again and the error passed on.
    /// </summary>
    public void Start()
    {
        _apiCaptureState.Occupy(_captureState);
        try
        {
            _keepAliveScope = _shutdownManager.BeginKeepAliveScope(_captureState);
        }
        catch
        {
            _apiCaptureState.Release(_captureState);
            throw;
        }
    }

    public void Stop()
    {
        _apiCaptureState.Release(_captureState);
        Interlocked.Exchange(ref _keepAliveScope, null)?.Dispose();
    }
}
