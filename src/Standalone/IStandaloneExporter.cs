/*
 * Exports the scene as a named standalone, in a chosen mode.
 */
using Eltador.RendererApi;

namespace Eltador.Standalone;

public interface IStandaloneExporter
{
	string TargetTempDir { get; }
	void ExportScene(string standaloneName, StandaloneMode mode);
	void Cleanup();
}
