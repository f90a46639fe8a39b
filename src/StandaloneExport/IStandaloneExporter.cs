/*
 * Exports a named standalone scene in a mode; exposes a temp directory and Cleanup.
 */
using Eltador.EltadorSettings;

namespace Eltador.StandaloneExport
{
    public interface IStandaloneExporter
    {
        string TargetTempDir { get; }

        void ExportScene(string standaloneName, RendererApi.StandaloneMode mode);

        void Cleanup();
    }
}
