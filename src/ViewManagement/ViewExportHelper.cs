/*
 * Decides whether geometry must be exported along with a view. Hosts where this is not
 * configurable always need the export. Other hosts need it only when the target document differs
 * from the renderer's current source, or when a user setting forces it.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using Eltador.Renderer;

namespace Eltador.ViewManagement
{
    public class ViewExportHelper
    {
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly ICadEnvironment _cadEnvironment;

        public bool IsViewGeometryExportConfigurable
            => _cadEnvironment.HostCad != HostCad.UnrealEngine  && _cadEnvironment.HostCad != HostCad.UnityEngine;

        public ViewExportHelper(
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            ISettingsDataProvider settingsDataProvider,
            ICadEnvironment cadEnvironment)
        {
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _settingsDataProvider = settingsDataProvider;
            _cadEnvironment = cadEnvironment;
        }

        public bool IsGeometryExportRequired(ICadDocument newRendererDocument, ICadDocument currentRendererDocument = null)
        {
            if (!IsViewGeometryExportConfigurable)
                return true;

            // When no current document is passed, the observer's source is used. Example: a new
            // document A and a source B differ, so the export is required whatever the setting
            // says.
            currentRendererDocument ??= _rendererActiveDocumentObserver.Source;
            var isDifferentDocument = newRendererDocument != currentRendererDocument;
            // If the documents match, this setting alone decides the result.
            var isForcedExport = _settingsDataProvider.CurrentSettingsData.GetValue<Setting.ExportViewGeometryWithinSameProject, bool>();
            return isDifferentDocument || isForcedExport;
        }
    }
}
