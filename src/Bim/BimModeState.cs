/*
 * Enables BIM mode by switching the renderer's selection mode on and adding the BimMode reason to
 * the live-update blockers, and disables it the reverse way. When switching selection mode fails,
 * the enable or disable returns false and the blockers are left as they were. A stopped instance
 * removes the reason and calls ResetState.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.Collaboration;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldTransfer;

namespace Eltador.Bim
{
    /// <summary>
    /// BIM mode turns on renderer selection mode, so elements can be picked for their BIM information, and blocks
    /// live updates while it is on.
    /// </summary>
    public class BimModeState : BaseApplicationModeState
    {
        private readonly IEltadorInstance _instance;
        private readonly ILiveUpdatesState _liveUpdatesState;

        public override GuiMode GuiMode => GuiMode.Bim;

        public BimModeState(IEltadorInstance instance, IRendererActiveDocumentObserver rendererActiveDocumentObserver, ILiveUpdatesState liveUpdatesState)
            : base(rendererActiveDocumentObserver)
        {
            _instance = instance;
            _liveUpdatesState = liveUpdatesState;
            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
            PropertyChangedWeakEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged, this);
        }

        private void EltadorInstance_OnStopped(object? sender, EventArgs e)
        {
            // Removed whether or not the mode was on, so no BimMode reason outlasts the stop.
            _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.BimMode);
            ResetState();
        }

        private void RendererActiveDocumentObserver_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Any property change of the observer, whatever its name, raises a change of
            // IsAvailable.
            RaisePropertyChanged(nameof(IsAvailable));
        }

        protected override Task<bool> OnTryEnableAsync()
        {
            if (!CollaborationModeState.TrySetSelectionModeEnabled(_instance, true)) return Task.FromResult(false);
            // Added only after selection mode is on, so a failed switch adds no blocking reason.
            _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.BimMode);
            return Task.FromResult(true);
        }

        protected override Task<bool> OnTryDisableAsync()
        {
            if (!CollaborationModeState.TrySetSelectionModeEnabled(_instance, false)) return Task.FromResult(false);
            _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.BimMode);
            return Task.FromResult(true);
        }
    }
}
