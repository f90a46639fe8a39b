/*
 * Implements the asset library GUI mode, which is available only when the base state allows it,
 * the HMD is off and CAD does not block live updates. Enabling gets the interaction API from a
 * short-lived API scope, forces live updates and enters scene interaction. Disabling undoes this
 * and clears the asset mouse entities. Changes on the three observed states re-raise IsAvailable.
 * When the instance stops while this mode is enabled, it runs the same cleanup without the API
 * calls and then calls ResetState.
 */
using System;
using System.Threading.Tasks;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldTransfer;

namespace Eltador.RendererAssetLibrary
{
    public class AssetLibraryModeState : BaseApplicationModeState
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly IHmdState _hmdState;
        private readonly ILiveUpdatesState _liveUpdatesState;
        private readonly IAssetMouseState _assetMouseState;

        public override GuiMode GuiMode => GuiMode.AssetLibrary;

        public override bool IsAvailable => base.IsAvailable && !_hmdState.IsEnabled && !_liveUpdatesState.AreLiveUpdatesBlockedByCad;

        public AssetLibraryModeState(IEltadorInstance instance, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IHmdState hmdState, ILiveUpdatesState liveUpdatesState, IAssetMouseState assetMouseState)
            : base(rendererActiveDocumentObserver)
        {
            _eltadorInstance = instance;
            _eltadorInstance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
            _hmdState = hmdState;
            _liveUpdatesState = liveUpdatesState;
            _assetMouseState = assetMouseState;

            // The handler ignores the property name, so any change on these sources re-raises
            // IsAvailable, which combines their values.
            PropertyChangedWeakEventManager.AddHandler(_liveUpdatesState, OnAvailabilityChanged, this);
            PropertyChangedWeakEventManager.AddHandler(rendererActiveDocumentObserver, OnAvailabilityChanged, this);
            PropertyChangedWeakEventManager.AddHandler(_hmdState, OnAvailabilityChanged, this);
        }

        private void EltadorInstance_OnStopped(object sender, EventArgs e)
        {
            // Cleanup runs only while this mode is enabled; otherwise a stop leaves live updates
            // and mouse entities untouched.
            if (IsEnabled)
            {
                _liveUpdatesState.StopEnforcedLiveUpdates();
                _assetMouseState.ClearAllEntities();
                ResetState();
            }
        }

        private void OnAvailabilityChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        protected override Task<bool> OnTryEnableAsync()
        {
            // The work is synchronous; its result is returned as an already completed task.
            return Task.FromResult(OnTryEnable());
        }

        private bool OnTryEnable()
        {
            // Enabling is refused under the same CAD condition that makes the mode unavailable.
            if (_liveUpdatesState.AreLiveUpdatesBlockedByCad)
            {
                return false;
            }

            using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();
            // Without an interaction API, enabling fails before live updates are started.
            if (!scope.TryGetInteractionApi(out IEltadorInteractionApi api))
            {
                return false;
            }

            _liveUpdatesState.StartEnforcedLiveUpdates();
            api.EnterSceneInteractionMode();

            return true;
        }

        protected override Task<bool> OnTryDisableAsync()
        {
            return Task.FromResult(OnTryDisable());
        }

        private bool OnTryDisable()
        {
            using IEltadorApiScope scope = _eltadorInstance.BeginApiScope();
            // Without an interaction API nothing is torn down, yet disabling still reports
            // success.
            if (scope.TryGetInteractionApi(out IEltadorInteractionApi api))
            {
                _liveUpdatesState.StopEnforcedLiveUpdates();
                _assetMouseState.ClearAllEntities();
                api.LeaveMultiAssetPlacementMode();
                api.LeaveSceneInteractionMode();
            }

            return true;
        }
    }
}
