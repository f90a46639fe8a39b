/*
 * Tracks which GUI mode the application is in and switches between six mode states, disabling the
 * current one before another is enabled. Enter, selection-enter and reset requests for those modes
 * run through GenericStateToggleAsync. It toggles the mode states and then calls
 * TrySetGuiModeAsync, where GuiModeChanging handlers may veto before GuiMode, the per-mode
 * subscription lifetime and the change events are updated. The document observer and live-updates
 * state push the application back toward Default when the open document becomes unusable, or when
 * CAD blocks live updates while the asset library is shown. IsAvailable changes of each mode state
 * are forwarded as GuiModeAvailabilityChanged.
 */
using System.ComponentModel;
using Eltador.Bim;
using Eltador.Collaboration;
using Eltador.Renderer;
using Eltador.RendererAssetLibrary;
using Eltador.SiteContext;
using Eltador.VideoRecording;
using Eltador.ViewManagement;
using Eltador.WorldTransfer;

namespace Eltador;

public class ApplicationState : IApplicationState
{
    private readonly BimModeState _bimModeState;
    private readonly CollaborationModeState _collaborationModeState;
    private readonly VideoEditorModeState _videoEditorModeState;
    private readonly ViewManagementModeState _viewManagementModeState;
    private readonly SiteContextModeState _siteContextModeState;
    private readonly AssetLibraryModeState _assetLibraryModeState;
    private readonly ISelectionState _selectionState;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly ILiveUpdatesState _liveUpdatesState;

    /// <summary>
    /// Replaced by a fresh instance and disposed on each successful mode change in
    /// TrySetGuiModeAsync, so subscriptions tied to it end when the mode is left.
    /// </summary>
    private WeakSubscriptionLifetime _currentModeSubscriptionLifetime = new();

    /// <summary>
    /// True only when the observer exists, its source is accessible, and that source is non-null
    /// and supports embedded data; a null Source fails the property pattern.
    /// </summary>
    private bool ValidDocumentOpen => _rendererActiveDocumentObserver is { IsSourceAccessible: true, Source.SupportsEmbeddedData: true };

    public bool HasExited { get; private set; }

    public void Exit()
    {
        HasExited = true;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasExited)));
    }

    public ApplicationState(
        BimModeState bimModeState,
        VideoEditorModeState videoEditorModeState,
        ViewManagementModeState viewManagementModeState,
        AssetLibraryModeState assetLibraryModeState,
        SiteContextModeState siteContextModeState,
        ISelectionState selectionState, 
        CollaborationModeState collaborationModeState,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver,
        ILiveUpdatesState liveUpdatesState)
    {
        _bimModeState = bimModeState;
        _collaborationModeState = collaborationModeState;
        _videoEditorModeState = videoEditorModeState;
        _viewManagementModeState = viewManagementModeState;
        _assetLibraryModeState = assetLibraryModeState;
        _siteContextModeState = siteContextModeState;

        var modes = new List<IApplicationModeState>
                    {
                        bimModeState,
                        collaborationModeState,
                        videoEditorModeState,
                        viewManagementModeState,
                        assetLibraryModeState,
                        siteContextModeState
                    };

        foreach (var mode in modes)
        {
            // Registered through the weak event manager with this instance as owner and filtered
            // to IsAvailable, so other property changes of a mode state do not reach the handler.
            PropertyChangedWeakEventManager.AddHandler(mode, ApplicationModeState_OnIsModeAvailableChanged, this, nameof(IApplicationModeState.IsAvailable));
        }
        
        _selectionState = selectionState;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _liveUpdatesState = liveUpdatesState;
        _rendererActiveDocumentObserver.PropertyChanged += RendererActiveDocumentObserver_PropertyChanged;
        _liveUpdatesState.PropertyChanged += LiveUpdatesState_PropertyChanged;
    }

    private void RendererActiveDocumentObserver_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IRendererActiveDocumentObserver.IsSourceAccessible))
        {
            if (!ValidDocumentOpen)
            {
                // Posted to the Avalonia UI thread without awaiting, so the reset result is
                // discarded; the handler reacts only to IsSourceAccessible changes that leave no
                // usable document.
                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(ResetGuiModeAsync);
            }
        }
    }

    private void LiveUpdatesState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ILiveUpdatesState.AreLiveUpdatesBlockedByCad))
        {
            // Only the asset library mode is left when CAD blocks live updates; any other current
            // mode stays active.
            if (_liveUpdatesState.AreLiveUpdatesBlockedByCad && GuiMode == GuiMode.AssetLibrary)
            {
                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(ResetGuiModeAsync);
            }
        }
    }

    private void ApplicationModeState_OnIsModeAvailableChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The handler is registered only on the six mode states in the constructor, so the sender
        // is always one of them.
        var modeState = (IApplicationModeState)sender!;
        GuiModeAvailabilityChanged?.Invoke(this, new GuiModeAvailabilityChangedEventArgs(modeState));
    }

    public Task<bool> ResetGuiModeAsync()
    {
        if (_pendingGuiMode is { } pending && pending == GuiMode.Default)
        {
            // Do not reset the gui mode if the last mode change requested was for the default mode.
            // This fixes an issue where the mode is changed to default (e.g. for live updates),
            // but the asynchronous modal might take a bit until it's displayed and in the meantime the document gets closed/deactivated,
            // causing this function to be called, interrupting the async switch to default mode.
            return Task.FromResult(true);
        }

        // Restricted cannot be left through a reset and reports false. For the other modes the
        // current mode state is toggled off with isEnabled false, which targets Default. Example:
        // in Bim, Bim is disabled, the second disable returns true because it is already off, and
        // GuiMode becomes Default unless a GuiModeChanging handler vetoes.
        return GuiMode switch
        {
            GuiMode.Default => Task.FromResult(true),
            GuiMode.Restricted => Task.FromResult(false),
            GuiMode.Bim => GenericStateToggleAsync(GuiMode.Bim, _bimModeState.TrySetEnabledAsync, false),
            GuiMode.Collaboration => GenericStateToggleAsync(GuiMode.Collaboration, _collaborationModeState.TrySetEnabledAsync, false),
            GuiMode.VideoEditor => GenericStateToggleAsync(GuiMode.VideoEditor, _videoEditorModeState.TrySetEnabledAsync, false),
            GuiMode.ViewManagement => GenericStateToggleAsync(GuiMode.ViewManagement, _viewManagementModeState.TrySetEnabledAsync, false),
            GuiMode.AssetLibrary => GenericStateToggleAsync(GuiMode.AssetLibrary, _assetLibraryModeState.TrySetEnabledAsync, false),
            GuiMode.SiteContext => GenericStateToggleAsync(GuiMode.SiteContext, _siteContextModeState.TrySetEnabledAsync, false),
            _ => throw new NotImplementedException(),
        };
    }

    public GuiMode GuiMode { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    public IWeakSubscriptionLifetime CurrentModeSubscriptionLifetime => _currentModeSubscriptionLifetime;

    /// <summary>
    /// Non-null only while GuiModeChanging handlers run and their cancellation is awaited; the
    /// finally block clears it even when a handler throws.
    /// </summary>
    private GuiMode? _pendingGuiMode = null;

    /// <summary>
    /// Changes only GuiMode and its events; callers must already have toggled the mode states,
    /// since nothing here enables or disables them.
    /// </summary>
    private async Task<bool> TrySetGuiModeAsync(GuiMode value)
    {
        if (GuiMode == value)
        {
            return true;
        }

        var oldGuiMode = GuiMode;
        var changingArgs = new GuiModeChangingEventArgs(oldGuiMode, value);
        try
        {
            _pendingGuiMode = value;
            GuiModeChanging?.Invoke(this, changingArgs);

            // Handlers can delay the decision asynchronously, so other requests such as
            // ResetGuiModeAsync may run before this resumes.
            if (await changingArgs.ShouldCancelAsync())
            {
                return false;
            }
        }
        finally
        {
            _pendingGuiMode = null;
        }

        // The new lifetime is in place before GuiModeChanged is raised, so handlers subscribing
        // during that event are bound to the new mode.
        Interlocked.Exchange(ref _currentModeSubscriptionLifetime, new WeakSubscriptionLifetime()).Dispose();

        GuiMode = value;
        GuiModeChanged?.Invoke(this, new GuiModeChangedEventArgs(oldGuiMode, GuiMode));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GuiMode)));

        return true;
    }

    public Task<bool> TryEnterGuiModeAsync(GuiMode mode)
    {
        // Entering the current mode succeeds without touching any mode state; Default is routed
        // through a reset and Restricted is refused.
        if (GuiMode == mode)
        {
            return Task.FromResult(true);
        }

        return InternalTryEnterGuiModeAsync(mode);
    }

    /// <summary>
    /// Also used by GenericStateToggleAsync to re-enter the previous mode, where mode equals
    /// GuiMode; bypassing the short-circuit lets the mode state that was disabled earlier be
    /// enabled again.
    /// </summary>
    private Task<bool> InternalTryEnterGuiModeAsync(GuiMode mode)
    {
        return mode switch
        {
            GuiMode.Default => ResetGuiModeAsync(),
            GuiMode.Restricted => Task.FromResult(false),
            GuiMode.Bim => GenericStateToggleAsync(GuiMode.Bim, _bimModeState.TrySetEnabledAsync, true),
            GuiMode.Collaboration => GenericStateToggleAsync(GuiMode.Collaboration, _collaborationModeState.TrySetEnabledAsync, true),
            GuiMode.VideoEditor => GenericStateToggleAsync(GuiMode.VideoEditor, _videoEditorModeState.TrySetEnabledAsync, true),
            GuiMode.ViewManagement => GenericStateToggleAsync(GuiMode.ViewManagement, _viewManagementModeState.TrySetEnabledAsync, true),
            GuiMode.AssetLibrary => GenericStateToggleAsync(GuiMode.AssetLibrary, _assetLibraryModeState.TrySetEnabledAsync, true),
            GuiMode.SiteContext => GenericStateToggleAsync(GuiMode.SiteContext, _siteContextModeState.TrySetEnabledAsync, true),
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// Only Bim and Collaboration return a selection, taken from the last selection event after the
    /// mode is active; it is null when that event is not an EntitySelectionEventArgs.
    /// </summary>
    public async Task<(bool success, EntitySelectionEventArgs? entities)> TryEnterSelectionGuiModeAsync(GuiMode mode)
    {
        switch (mode)
        {
            case GuiMode.Bim:
                var success = GuiMode == mode;
                if (!success)
                {
                    success = await GenericStateToggleAsync(GuiMode.Bim, _bimModeState.TrySetEnabledAsync, true);
                }

                return (success, success ? _selectionState.LastSelectionEvent as EntitySelectionEventArgs : null);

            case GuiMode.Collaboration:
                success = GuiMode == mode;
                if (!success)
                {
                    success = await GenericStateToggleAsync(GuiMode.Collaboration, _collaborationModeState.TrySetEnabledAsync, true);
                }
                return (success, success ? _selectionState.LastSelectionEvent as EntitySelectionEventArgs : null);

            default:
                // Other modes never carry entities, even when the switch succeeds.
                success = GuiMode == mode;
                if (!success)
                {
                    success = await TryEnterGuiModeAsync(mode);
                }

                return (success, null);
        }
    }

    /// <summary>
    /// Unlike CanSetGuiMode, the current mode counts as not enterable, and Default is always
    /// enterable even with no valid document. Example: in Bim with a valid document, Bim gives
    /// false and VideoEditor gives the video editor state's IsAvailable.
    /// </summary>
    public bool CanEnterGuiMode(GuiMode mode) => mode switch
    {
        GuiMode.Default => true,
        GuiMode.Restricted => false,
        _ => ValidDocumentOpen && GuiMode != mode && CanSetGuiMode(mode),
    };

    private bool CanSetGuiMode(GuiMode mode)
    {
        // The current mode always passes, so reset and re-entry through GenericStateToggleAsync
        // succeed even after that mode's IsAvailable has turned false.
        return GuiMode == mode || mode switch
        {
            GuiMode.Default => true,
            GuiMode.Bim => _bimModeState.IsAvailable,
            GuiMode.Collaboration => _collaborationModeState.IsAvailable,
            GuiMode.ViewManagement => _viewManagementModeState.IsAvailable,
            GuiMode.VideoEditor => _videoEditorModeState.IsAvailable,
            GuiMode.AssetLibrary => _assetLibraryModeState.IsAvailable,
            GuiMode.SiteContext => _siteContextModeState.IsAvailable,
            GuiMode.Restricted => false,
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// The mode being left is disabled before the target is prepared, so this method never leaves
    /// two modes enabled. On a GuiModeChanging veto the target is toggled back and the left mode
    /// re-entered, as it is when the target fails to enable; the result is false either way.
    /// Example: Bim to VideoEditor vetoed disables Bim, enables then disables VideoEditor,
    /// re-enables Bim, and GuiMode stays Bim.
    /// </summary>
    private async Task<bool> GenericStateToggleAsync(
        GuiMode mode,
        Func<bool, Task<bool>> toggleMethod,
        bool isEnabled)
    {
        // Check if the mode is generally available.
        if (!CanSetGuiMode(mode) || !await InternalResetGuiModeAsync())
        {
            // The mode is unavailable or the user prevented the closing of the current open mode -> Interrupt the mode change.
            return false;
        }

        // Enable/prepare the new mode.
        if (await toggleMethod.Invoke(isEnabled))
        {
            // Apply the new mode.
            if (await TrySetGuiModeAsync(isEnabled
                                             ? mode
                                             : GuiMode.Default))
            {
                // Success -> Finished.
                return true;
            }

            // Could not switch the gui mode -> Reset the mode.
            // -> Revert to the state before toggleMethod was applied. 
            if (await toggleMethod.Invoke(!isEnabled))
            {
                // Reverting succeeded -> Re-enter the current gui mode.
                await InternalTryEnterGuiModeAsync(GuiMode);
            }
        }
        else if (mode != GuiMode)
        {
            // The new mode could not be enabled -> Re-enter the current gui mode, disabled above.
            await InternalTryEnterGuiModeAsync(GuiMode);
        }

        // Reached on every path except a successful TrySetGuiModeAsync, including after the
        // earlier mode was restored.
        return false;
    }

    /// <summary>
    /// Disables the current mode state without changing GuiMode; in Restricted it throws, so
    /// callers must not reach it from that mode.
    /// </summary>
    private Task<bool> InternalResetGuiModeAsync() =>
        GuiMode switch
        {
            GuiMode.Default => Task.FromResult(true),
            GuiMode.Collaboration => _collaborationModeState.TrySetEnabledAsync(false),
            GuiMode.Bim => _bimModeState.TrySetEnabledAsync(false),
            GuiMode.VideoEditor => _videoEditorModeState.TrySetEnabledAsync(false),
            GuiMode.ViewManagement => _viewManagementModeState.TrySetEnabledAsync(false),
            GuiMode.AssetLibrary => _assetLibraryModeState.TrySetEnabledAsync(false),
            GuiMode.SiteContext => _siteContextModeState.TrySetEnabledAsync(false),
            GuiMode.Restricted => throw new NotSupportedException(),
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// Raised before GuiMode changes; handlers may veto through the arguments, which makes the
    /// whole toggle revert.
    /// </summary>
    public event EventHandler<GuiModeChangingEventArgs>? GuiModeChanging;
    public event EventHandler<GuiModeChangedEventArgs>? GuiModeChanged;
    public event EventHandler<GuiModeAvailabilityChangedEventArgs>? GuiModeAvailabilityChanged;
}
