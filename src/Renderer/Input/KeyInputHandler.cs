/*
 * Turns renderer keyboard callbacks into UI-thread KeyDown and KeyUp events for a set of physical
 * keys. When the instance starts, each key in KeyInputMap and each key added through
 * SubscribeToKey is translated through a fixed table to a renderer scancode and subscribed. On
 * stop all subscriptions are disposed and the held-key set is cleared. Callbacks are moved to the
 * UI dispatcher, which updates the held keys that GetModifiers and HasPendingEvents read. Key-down
 * events are dropped while the HMD state is enabled or a view export is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Avalonia.Input;
using Avalonia.Threading;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.ViewManagement;

namespace Eltador.Renderer.Input;

public class KeyInputEventArgs(PhysicalKey key) : EventArgs
{
    public PhysicalKey Key { get; } = key;
}

public class KeyInputHandler
{
    private readonly IEltadorInstance _eltadorInstance;
    private readonly IHmdState _hmdState;
    private readonly IViewExportManager _viewExportManager;
    /// <summary>
    /// Keys pressed and not yet released, as seen on the UI thread; only keys whose down event was
    /// accepted are added.
    /// </summary>
    private readonly HashSet<PhysicalKey> _keysDown = [];
    /// <summary>
    /// Keys outside KeyInputMap that were added through SubscribeToKey; kept so they are subscribed
    /// again on every start.
    /// </summary>
    private readonly HashSet<PhysicalKey> _additionallyMappedKeys = [];

    /// <summary>
    /// Holds two handles per registered key, one for key-up and one for key-down; they are disposed
    /// and the list emptied on stop.
    /// </summary>
    private readonly IList<IDisposable> _callbackSubscriptionContexts = [];

    /// <summary>
    /// Every key passed to RegisterKeyInputCallback must be in this table, or the indexer throws
    /// KeyNotFoundException; every KeyInputMap key is present.
    /// </summary>
    private static readonly ImmutableDictionary<PhysicalKey, KeyScancode> AvaloniaKeyToRendererKey =
        new Dictionary<PhysicalKey, KeyScancode>
            {
                { PhysicalKey.Escape, KeyScancode.KeyEscape },
                { PhysicalKey.Backquote, KeyScancode.KeyGrave },
                { PhysicalKey.Digit0, KeyScancode.Key0 },
                { PhysicalKey.Digit1, KeyScancode.Key1 },
                { PhysicalKey.Digit2, KeyScancode.Key2 },
                { PhysicalKey.Digit3, KeyScancode.Key3 },
                { PhysicalKey.Digit4, KeyScancode.Key4 },
                { PhysicalKey.Digit5, KeyScancode.Key5 },
                { PhysicalKey.Digit6, KeyScancode.Key6 },
                { PhysicalKey.Digit7, KeyScancode.Key7 },
                { PhysicalKey.Digit8, KeyScancode.Key8 },
                { PhysicalKey.Digit9, KeyScancode.Key9 },
                { PhysicalKey.Minus, KeyScancode.KeyMinus },
                { PhysicalKey.Equal, KeyScancode.KeyEquals },
                { PhysicalKey.Backspace, KeyScancode.KeyBackspace },
                { PhysicalKey.Q, KeyScancode.KeyQ },
                { PhysicalKey.W, KeyScancode.KeyW },
                { PhysicalKey.E, KeyScancode.KeyE },
                { PhysicalKey.R, KeyScancode.KeyR },
                { PhysicalKey.T, KeyScancode.KeyT },
                { PhysicalKey.Y, KeyScancode.KeyY },
                { PhysicalKey.U, KeyScancode.KeyU },
                { PhysicalKey.I, KeyScancode.KeyI },
                { PhysicalKey.O, KeyScancode.KeyO },
                { PhysicalKey.P, KeyScancode.KeyP },
                { PhysicalKey.A, KeyScancode.KeyA },
                { PhysicalKey.S, KeyScancode.KeyS },
                { PhysicalKey.D, KeyScancode.KeyD },
                { PhysicalKey.F, KeyScancode.KeyF },
                { PhysicalKey.G, KeyScancode.KeyG },
                { PhysicalKey.H, KeyScancode.KeyH },
                { PhysicalKey.J, KeyScancode.KeyJ },
                { PhysicalKey.K, KeyScancode.KeyK },
                { PhysicalKey.L, KeyScancode.KeyL },
                { PhysicalKey.Z, KeyScancode.KeyZ },
                { PhysicalKey.X, KeyScancode.KeyX },
                { PhysicalKey.C, KeyScancode.KeyC },
                { PhysicalKey.V, KeyScancode.KeyV },
                { PhysicalKey.B, KeyScancode.KeyB },
                { PhysicalKey.N, KeyScancode.KeyN },
                { PhysicalKey.M, KeyScancode.KeyM },
                { PhysicalKey.F1, KeyScancode.KeyF1 },
                { PhysicalKey.F2, KeyScancode.KeyF2 },
                { PhysicalKey.F3, KeyScancode.KeyF3 },
                { PhysicalKey.F4, KeyScancode.KeyF4 },
                { PhysicalKey.F5, KeyScancode.KeyF5 },
                { PhysicalKey.F6, KeyScancode.KeyF6 },
                { PhysicalKey.F7, KeyScancode.KeyF7 },
                { PhysicalKey.F8, KeyScancode.KeyF8 },
                { PhysicalKey.F9, KeyScancode.KeyF9 },
                { PhysicalKey.F10, KeyScancode.KeyF10 },
                { PhysicalKey.F11, KeyScancode.KeyF11 },
                { PhysicalKey.F12, KeyScancode.KeyF12 },
                { PhysicalKey.NumPad0, KeyScancode.KeyNumpad0 },
                { PhysicalKey.NumPad1, KeyScancode.KeyNumpad1 },
                { PhysicalKey.NumPad2, KeyScancode.KeyNumpad2 },
                { PhysicalKey.NumPad3, KeyScancode.KeyNumpad3 },
                { PhysicalKey.NumPad4, KeyScancode.KeyNumpad4 },
                { PhysicalKey.NumPad5, KeyScancode.KeyNumpad5 },
                { PhysicalKey.NumPad6, KeyScancode.KeyNumpad6 },
                { PhysicalKey.NumPad7, KeyScancode.KeyNumpad7 },
                { PhysicalKey.NumPad8, KeyScancode.KeyNumpad8 },
                { PhysicalKey.NumPad9, KeyScancode.KeyNumpad9 },
                { PhysicalKey.NumPadDecimal, KeyScancode.KeyNumpadDecimal },
                { PhysicalKey.NumPadEnter, KeyScancode.KeyNumpadEnter },
                { PhysicalKey.Tab, KeyScancode.KeyTab },
                { PhysicalKey.Enter, KeyScancode.KeyReturn },
                { PhysicalKey.Space, KeyScancode.KeySpace },
                { PhysicalKey.ControlLeft, KeyScancode.KeyLeftControl },
                { PhysicalKey.AltLeft, KeyScancode.KeyLeftAlt },
                { PhysicalKey.ShiftLeft, KeyScancode.KeyLeftShift },
                { PhysicalKey.ControlRight, KeyScancode.KeyRightControl },
                { PhysicalKey.AltRight, KeyScancode.KeyRightAlt },
                { PhysicalKey.ShiftRight, KeyScancode.KeyRightShift },
                { PhysicalKey.Home, KeyScancode.KeyHome },
                { PhysicalKey.End, KeyScancode.KeyEnd },
                { PhysicalKey.ArrowUp, KeyScancode.KeyUp },
                { PhysicalKey.ArrowLeft, KeyScancode.KeyLeft },
                { PhysicalKey.ArrowRight, KeyScancode.KeyRight },
                { PhysicalKey.ArrowDown, KeyScancode.KeyDown },
                { PhysicalKey.PageUp, KeyScancode.KeyPageUp },
                { PhysicalKey.PageDown, KeyScancode.KeyPageDown },
                { PhysicalKey.Insert, KeyScancode.KeyInsert },
                { PhysicalKey.Delete, KeyScancode.KeyDelete },
            }
            .ToImmutableDictionary();

    public event EventHandler<KeyInputEventArgs> KeyUp;
    public event EventHandler<KeyInputEventArgs> KeyDown;

    /// <summary>
    /// True while at least one accepted key-down has had no key-up yet.
    /// </summary>
    public bool HasPendingEvents => _keysDown.Any();

    public KeyInputHandler(IEltadorInstance eltadorInstance,
                           IHmdState hmdState,
                           IViewExportManager viewExportManager)
    {
        _eltadorInstance = eltadorInstance;
        _hmdState = hmdState;
        _viewExportManager = viewExportManager;

        _eltadorInstance.AddStartedWeakEventHandler(EltadorInstance_OnEltadorStarted, this);
        _eltadorInstance.AddStoppedWeakEventHandler(EltadorInstance_OnEltadorStopped, this);
    }

    /// <summary>
    /// Folds the held keys into flags, with left and right variants giving the same flag. For
    /// example, with ShiftRight and ControlLeft held the result is Shift | Control; held
    /// non-modifier keys add nothing.
    /// </summary>
    public KeyModifiers GetModifiers()
    {
        var result = KeyModifiers.None;

        foreach (var key in _keysDown)
        {
            switch (key)
            {
                case PhysicalKey.ShiftLeft:
                case PhysicalKey.ShiftRight:
                    result |= KeyModifiers.Shift;
                    break;

                case PhysicalKey.ControlLeft:
                case PhysicalKey.ControlRight:
                    result |= KeyModifiers.Control;
                    break;

                case PhysicalKey.AltLeft:
                case PhysicalKey.AltRight:
                    result |= KeyModifiers.Alt;
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Keys already in KeyInputMap or already added are ignored, so no second subscription is made.
    /// A new key is registered at once and again on every later start. If the keyboard API is not
    /// available at that moment, only the record is kept and the subscription comes at the next
    /// start.
    /// </summary>
    public void SubscribeToKey(PhysicalKey key)
    {
        if (KeyInputMap.AllMappedKeys.ContainsKey(key) || _additionallyMappedKeys.Contains(key))
            return;

        _additionallyMappedKeys.Add(key);
        RegisterKeyInputCallback(key);
    }

    private void EltadorInstance_OnEltadorStarted(object sender, EventArgs e)
    {
        // Map keys are registered first, then the additional ones, and each registration opens its
        // own API scope.
        foreach (var key in KeyInputMap.AllMappedKeys.Keys.Concat(_additionallyMappedKeys))
        {
            RegisterKeyInputCallback(key);
        }
    }

    private void EltadorInstance_OnEltadorStopped(object sender, EventArgs e)
    {
        foreach (var subscription in _callbackSubscriptionContexts)
        {
            subscription.Dispose();
        }

        _callbackSubscriptionContexts.Clear();
        // Clearing the held keys makes GetModifiers and HasPendingEvents start empty after a
        // restart.
        _keysDown.Clear();
    }

    private void RegisterKeyInputCallback(PhysicalKey key)
    {
        // Opens a new API scope per call, disposed when the method ends. Without a keyboard API
        // nothing is subscribed and no handles are stored.
        using var apiScope = _eltadorInstance.BeginApiScope();

        if (!apiScope.TryGetKeyboardInputApi(out var keyboardApi))
            return;

        var rendererKey = AvaloniaKeyToRendererKey[key];

        // The UI-side handlers receive the captured PhysicalKey, not the scancode. Each callback
        // only queues work on the UI dispatcher, so the held-key set is touched only from the UI
        // thread.
        keyboardApi.SubscribeToKeyUpEvent(
            rendererKey,
            () => Dispatcher.UIThread.InvokeAsync(() => { InvokeKeyUpEvent(key); }),
            out var onKeyUpHandle);

        keyboardApi.SubscribeToKeyDownEvent(
            rendererKey,
            () => Dispatcher.UIThread.InvokeAsync(() => { InvokeKeyDownEvent(key); }),
            out var onKeyDownHandle);

        _callbackSubscriptionContexts.Add(onKeyUpHandle);
        _callbackSubscriptionContexts.Add(onKeyDownHandle);
    }

    /// <summary>
    /// Input passes on only when the HMD state is disabled and no view export is in progress.
    /// </summary>
    private bool IsInputConsumable
        => !_hmdState.IsEnabled && !_viewExportManager.IsExportInProgress;

    /// <summary>
    /// The key leaves the held set even when input is not consumable, so a release during an export
    /// still clears a key pressed before it; only the KeyUp event is suppressed then.
    /// </summary>
    private void InvokeKeyUpEvent(PhysicalKey key)
    {
        _keysDown.Remove(key);

        if (IsInputConsumable)
            KeyUp?.Invoke(this, new KeyInputEventArgs(key));
    }

    private void InvokeKeyDownEvent(PhysicalKey key)
    {
        if (!IsInputConsumable)
        {
            return;
        }

        // HashSet.Add returns false for a key already held, so repeated down callbacks raise
        // KeyDown only once; for example, holding B gives one KeyDown until B's KeyUp arrives.
        if (!_keysDown.Add(key))
        {
            return;
        }

        KeyDown?.Invoke(this, new KeyInputEventArgs(key));
    }
}
