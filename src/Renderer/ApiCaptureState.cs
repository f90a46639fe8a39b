namespace Eltador.Renderer;

/// <summary>
/// The shared capture lock: one capture mode at a time.
/// </summary>
public class ApiCaptureState : ObservableObject, IApiCaptureState
{
    private readonly object _lock = new();
    private CaptureStates _state;

    public bool IsAvailable => _state == CaptureStates.NotCapturing;

    public CaptureStates State
    {
        get => _state;
        set
        {
            if (value == CaptureStates.NotCapturing)
                throw new ArgumentException($"Use {nameof(Release)} to end a capture.", nameof(value));
            Occupy(value);
        }
    }

    public string StateName => _state.ToString();

    /// <summary>
    /// Throws <see cref="CaptureStateCouldNotOccupyException"/> with the state's name when the lock is not free.
    /// </summary>
    public void Occupy(CaptureStates state)
    {
        if (state == CaptureStates.NotCapturing)
            throw new ArgumentException($"Use {nameof(Release)} to end a capture.", nameof(state));
        lock (_lock)
        {
            if (!IsAvailable)
                throw new CaptureStateCouldNotOccupyException(state.ToString());
            _state = state;
        }
        RaiseStateChanged();
    }

    /// <summary>
    /// Does nothing when nothing is occupied; throws <see cref="CaptureStateCouldNotReleaseException"/> with the
    /// state's name when another state holds the lock.
    /// </summary>
    public void Release(CaptureStates state)
    {
        lock (_lock)
        {
            if (_state == CaptureStates.NotCapturing)
                return;
            if (_state != state)
                throw new CaptureStateCouldNotReleaseException(state.ToString());
            _state = CaptureStates.NotCapturing;
        }
        RaiseStateChanged();
    }

    private void RaiseStateChanged()
    {
        RaisePropertyChanged(nameof(State));
        RaisePropertyChanged(nameof(StateName));
        RaisePropertyChanged(nameof(IsAvailable));
    }
}
