/*
 * Asset interaction tools: selection, single or multi placement, scale, translation, rotation.
 */
namespace Eltador.RendererAssetLibrary;

public enum AssetInteractionTool
{
    Selection,
    SingleAssetPlacement,
    MultiAssetPlacement,
    Scale,
    Translation,
    Rotation,
}
