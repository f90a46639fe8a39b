using System;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Provides data for <see cref="IRendererAssetLibrary.PlaceholderTransformationStatusChanged"/>.
/// </summary>
public class PlaceholderTransformationStatusChangedEventArgs : EventArgs
{
    /// <summary>
    /// Obtains the renderer instance id of the associated placeholder.
    /// </summary>
    public RendererInstanceId RendererInstanceId { get; }

    /// <summary>
    /// The transformation operation change reported for this placeholder instance.
    /// </summary>
    public EltadorAPI.PlaceholderTransformationOperationChange Operation { get; }

    /// <summary>
    /// Stores both values as given; the properties have no setters, so every handler sees the same
    /// data.
    /// </summary>
    public PlaceholderTransformationStatusChangedEventArgs(RendererInstanceId rendererInstanceId, EltadorAPI.PlaceholderTransformationOperationChange operation)
    {
        RendererInstanceId = rendererInstanceId;
        Operation = operation;
    }
}
