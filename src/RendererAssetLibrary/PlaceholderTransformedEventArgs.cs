using System;
using Eltador.Renderer;
using GlmSharp;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Provides data for <see cref="IRendererAssetLibrary.PlaceholderTransformed"/>.
/// </summary>
public class PlaceholderTransformedEventArgs : EventArgs
{
    /// <summary>
    /// Obtains the renderer instance id of the transformed placeholder.
    /// </summary>
    public RendererInstanceId RendererInstanceId { get; }

    /// <summary>
    /// Obtains the new, transformed world transformation matrix.
    /// </summary>
    public mat4 TransformationMatrix { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PlaceholderTransformedEventArgs"/> class with the provided property values.
    /// </summary>
    public PlaceholderTransformedEventArgs(RendererInstanceId rendererInstanceId, mat4 transformationMatrix)
    {
        RendererInstanceId = rendererInstanceId;
        // mat4 is a GlmSharp struct, so these args hold a copy. Later changes to the caller's
        // matrix do not show here.
        TransformationMatrix = transformationMatrix;
    }
}
