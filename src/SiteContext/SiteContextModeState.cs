/*
 * Entering this mode turns the site context's edit flag on, and leaving it turns the flag off. A
 * renderer stop also clears the flag and resets the mode state. The mode is available when the
 * base rules allow it and no site context import is running. Changes on the active-document
 * observer or on IsImporting raise IsAvailable again, so bound views re-read it.
 */
using System;
using System.ComponentModel;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.SiteContext
{
    /// <summary>
    /// Site-context mode is the edit mode of the site context: it mirrors itself in
    /// <see cref="SiteContextState.IsEditModeEnabled"/> and is unavailable while a site context is being imported.
    /// </summary>
    public class SiteContextModeState : BaseApplicationModeState
    {
        private readonly SiteContextState _siteContextState;

        public override GuiMode GuiMode => GuiMode.SiteContext;

        public override bool IsAvailable => base.IsAvailable && !_siteContextState.IsImporting;

        public SiteContextModeState(IEltadorInstance instance, IRendererActiveDocumentObserver rendererActiveDocumentObserver, SiteContextState siteContextState)
            : base(rendererActiveDocumentObserver)
        {
            _siteContextState = siteContextState;
            instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped, this);
            // Every property change of the observer re-raises IsAvailable, whatever the property's
            // name.
            PropertyChangedWeakEventManager.AddHandler(rendererActiveDocumentObserver, OnAvailabilityChanged, this);
            // Only IsImporting changes on the site context state are passed on.
            PropertyChangedWeakEventManager.AddHandler(siteContextState, OnAvailabilityChanged, this, nameof(SiteContextState.IsImporting));
        }

        private void EltadorInstance_OnStopped(object? sender, EventArgs e)
        {
            // The flag is cleared before ResetState, so it is off even if the mode was active when
            // the renderer stopped.
            _siteContextState.IsEditModeEnabled = false;
            ResetState();
        }

        private void OnAvailabilityChanged(object? sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        /// <summary>
        /// Enabling and disabling cannot fail here; both complete at once with true.
        /// </summary>
        protected override Task<bool> OnTryEnableAsync()
        {
            _siteContextState.IsEditModeEnabled = true;
            return Task.FromResult(true);
        }

        protected override Task<bool> OnTryDisableAsync()
        {
            _siteContextState.IsEditModeEnabled = false;
            return Task.FromResult(true);
        }
    }
}
