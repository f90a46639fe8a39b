/*
 * Base for the mode states that ApplicationState switches between, holding an enabled flag and
 * reporting availability from the active renderer document. TrySetEnabledAsync treats a request
 * for the current state as success. Otherwise it refuses to enable an unavailable mode, lets
 * PreviewModeDisable handlers veto disabling, and then runs the subclass hook. IsEnabled changes
 * only after that hook succeeds.
 */
using System.ComponentModel;
using Eltador.Renderer;

namespace Eltador;

public abstract class BaseApplicationModeState : ObservableObject, IApplicationModeState
{
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;

    protected BaseApplicationModeState(
        IRendererActiveDocumentObserver rendererActiveDocumentObserver)
    {
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
    }

    public abstract GuiMode GuiMode { get; }

    public virtual bool IsAvailable
    {
        get
        {
            if (_rendererActiveDocumentObserver is { IsSourceAccessible: true, Source.SupportsEmbeddedData: true })
            {
                return true;
            }

            return false;
        }
    }

    private bool _isEnabled;

    public bool IsEnabled
    {
        get => _isEnabled;
        // SetProperty raises the change notification, so only TrySetEnabledAsync and ResetState
        // can flip the flag.
        private set => SetProperty(ref _isEnabled, value);
    }

    protected void ResetState()
    {
        // Bypasses availability checks, veto and hooks.
        IsEnabled = false;
    }

    public event EventHandler<CancelEventArgs>? PreviewModeDisable;

    public async Task<bool> TrySetEnabledAsync(bool enabled)
    {
        if (IsEnabled == enabled)
        {
            return true;
        }

        if (enabled && !IsAvailable)
        {
            return false;
        }

        if (!enabled && IsDisablingVetoed())
        {
            return false;
        }

        if (!await (enabled
                        ? OnTryEnableAsync()
                        : OnTryDisableAsync()))
        {
            return false;
        }

        IsEnabled = enabled;
        return true;
    }

    protected virtual Task<bool> OnTryEnableAsync() => Task.FromResult(true);

    protected virtual Task<bool> OnTryDisableAsync() => Task.FromResult(true);

    private bool IsDisablingVetoed()
    {
        var args = new CancelEventArgs();
        // Handlers can veto only disabling; enabling never raises this event.
        PreviewModeDisable?.Invoke(this, args);
        if (args.Cancel)
        {
            // Required precondition is not met -> cancel disabling of this mode.
            return true;
        }

        return false;
    }
}
