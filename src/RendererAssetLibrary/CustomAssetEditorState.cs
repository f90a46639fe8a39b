/*
 * Whether the custom asset editor is running or not running.
 */
namespace Eltador.RendererAssetLibrary;

public enum CustomAssetEditorState
{
    NotRunning,
    Running
}
