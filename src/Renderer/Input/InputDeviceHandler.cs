/*
 * Keeps InputDevice in step with the renderer's input device while the instance runs. On start it
 * subscribes to device changes and reads the current device. On stop it disposes that subscription
 * and leaves InputDevice at its last value.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer.Input
{
    public class InputDeviceHandler : ObservableObject
    {
        private readonly IEltadorInstance _instance;

        private IDisposable _inputCallbackSubscriptionContext;

        private EltadorInputDevice _inputDevice;

        public EltadorInputDevice InputDevice
        {
            get { return _inputDevice; }
            set { this.SetProperty(ref _inputDevice, value); }
        }

        public InputDeviceHandler(IEltadorInstance instance)
        {
            _instance = instance;

            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnEltadorStopped, this);
            _instance.AddStartedWeakEventHandler(EltadorInstance_OnEltadorStarted, this);
        }

        private void EltadorInstance_OnEltadorStarted(object sender, EventArgs e)
        {
            using (var scope = _instance.BeginApiScope())
            {
                // Without a keyboard input API the handler does nothing, and InputDevice keeps its
                // previous value.
                if (!scope.TryGetKeyboardInputApi(out var inputApi))
                    return;

                // Subscribing before the read means a change reported after the read still updates
                // InputDevice.
                inputApi.SubscribeToInputDeviceChangedEvent(
                    InputApi_OnDeviceChanged, out _inputCallbackSubscriptionContext);

                inputApi.GetInputDevice(out EltadorInputDevice device);

                InputDevice = device;
            }
        }

        private void EltadorInstance_OnEltadorStopped(object sender, EventArgs e)
        {
            _inputCallbackSubscriptionContext?.Dispose();
        }

        private void InputApi_OnDeviceChanged(EltadorInputDevice mainInputDevice)
        {
            InputDevice = mainInputDevice;
        }
    }
}
