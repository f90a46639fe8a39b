using System;
using System.ComponentModel;
using System.Threading.Tasks;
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
            _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.BimMode);
            ResetState();
        }

        private void RendererActiveDocumentObserver_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        protected override Task<bool> OnTryEnableAsync()
        {
            if (!TrySetSelectionMode(true)) return Task.FromResult(false);
            _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.BimMode);
            return Task.FromResult(true);
        }

        protected override Task<bool> OnTryDisableAsync()
        {
            if (!TrySetSelectionMode(false)) return Task.FromResult(false);
            _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.BimMode);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Fails when no selection API is available or the renderer call times out.
        /// </summary>
        private bool TrySetSelectionMode(bool enabled)
        {
            using var scope = _instance.BeginApiScope();
            if (!scope.TryGetSelectionApi(out var selectionApi)) return false;
            selectionApi.GetSelectionModeEnabled(out var initialState);
            return initialState == enabled || selectionApi.SetSelectionModeEnabled(enabled) != EltadorResult.TimedOut;
        }
    }
}
