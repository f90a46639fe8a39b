/*
 * Tracks whether the collaboration GUI mode can be used and switches it by turning the renderer's
 * selection mode on or off. The mode is available only when the base state allows it, no view
 * export is in progress and the HMD is not enabled. The constructor subscribes weakly to the
 * instance's stopped event and to property changes on the HMD state, the active document observer
 * and the export manager. Each of those property changes re-raises IsAvailable so bound controls
 * re-evaluate it, and a stop of the instance resets the mode state.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.Hmd;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.ViewManagement;

namespace Eltador.Collaboration
{
    public class CollaborationModeState : BaseApplicationModeState
    {
        private readonly IEltadorInstance _instance;
        private readonly IHmdState _hmdState;
        private readonly IViewExportManager _viewExportManager;

        public override GuiMode GuiMode => GuiMode.Collaboration;

        public CollaborationModeState(IEltadorInstance instance, IHmdState hmdState, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IViewExportManager viewExportManager)
            : base(rendererActiveDocumentObserver)
        {
            _instance = instance;
            _hmdState = hmdState;
            _viewExportManager = viewExportManager;

            // Weak subscriptions mean the event sources hold no strong reference to this state, so
            // it can be collected while they live on.
            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
            PropertyChangedWeakEventManager.AddHandler(hmdState, HmdState_OnIsEnabledChanged, this, nameof(IHmdState.IsEnabled));
            // No property name filter here, so every property change on the observer re-raises
            // IsAvailable.
            PropertyChangedWeakEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged, this);
            PropertyChangedWeakEventManager.AddHandler(viewExportManager, ViewExportManager_OnIsExportInProgressChanged, this, nameof(IViewExportManager.IsExportInProgress));
        }
        private void EltadorInstance_OnStopped(object sender, EventArgs e)
        {
            ResetState();
        }

        private void HmdState_OnIsEnabledChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        private void RendererActiveDocumentObserver_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        private void ViewExportManager_OnIsExportInProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        /// <summary>
        /// Example: with the HMD enabled this is false, whatever the base state or export status
        /// says.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && !_viewExportManager.IsExportInProgress && !_hmdState.IsEnabled;

        protected override Task<bool> OnTryEnableAsync()
        {
            // The switch runs synchronously and its result is only wrapped in a completed task.
            return Task.FromResult(TrySetSelectionModeEnabled(_instance, true));
        }

        protected override Task<bool> OnTryDisableAsync()
        {
            return Task.FromResult(TrySetSelectionModeEnabled(_instance, false));
        }

        /// <summary>
        /// Returns true when the renderer already is in the wanted state; fails if no selection API
        /// is available or the call times out. BIM mode switches selection mode through this too.
        /// </summary>
        internal static bool TrySetSelectionModeEnabled(IEltadorInstance instance, bool enabled)
        {
            // The using block disposes the API scope on every return path, including the early
            // ones.
            using (var scope = instance.BeginApiScope())
            {
                if (!scope.TryGetSelectionApi(out var selectionApi)) return false;
                // Reading the current state first avoids a set call when nothing would change.
                selectionApi.GetSelectionModeEnabled(out var initialState);
                if (initialState == enabled) return true;
                // Only a time-out counts as failure; any other result of the set call is treated
                // as success.
                if (selectionApi.SetSelectionModeEnabled(enabled) == EltadorResult.TimedOut) return false;
                return true;
            }
        }
    }
}
