using System;
using System.ComponentModel;
using Eltador.Cad.Views;

namespace Eltador.ViewManagement
{
    public partial class EltadorViewDataManager
    {
        /// <summary>
        /// Any change of the renderer's document or its accessibility recreates both providers for
        /// the document now shown.
        /// </summary>
        private void RendererDocumentObserver_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateEmbeddedEltadorViewsProvider();
            UpdateEmbeddedSettingsProvider();
            RaiseEltadorViewsDataChanged();
        }

        /// <summary>
        /// Deletes the data of a removed view of the document whose data is loaded; failures are
        /// logged.
        /// </summary>
        private async void CadViews_OnViewRemoved(object sender, ViewRemovedEventArgs e)
        {
            try
            {
                if (_embeddedEltadorViewsProvider != null && e.View.Document == _embeddedEltadorViewsProvider.Document)
                    await RemoveViewDataAsync(e.View.Document, e.View.Name);
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        }

        /// <summary>
        /// Presets were added, renamed or deleted: the stored links are checked again. On a switch of
        /// the renderer's document this runs before the providers are recreated, so it waits until
        /// they are the shown document's: another document's views would make every entry invalid.
        /// </summary>
        private void VisualSettingsManager_OnAllPresetsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_embeddedEltadorViewsProvider != null && _embeddedSettingsProvider != null && _embeddedEltadorViewsProvider.Document == _rendererDocumentObserver.Source)
                UpdateViewsDataAsync().ContinueWith(RaiseEltadorViewsDataChangedOnCompletion);
        }
    }
}
