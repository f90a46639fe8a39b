using System;

namespace Eltador.RendererAssetLibrary;

/// <summary>
/// Provides data for <see cref="IRendererAssetLibrary.SelectedAreaStateChanged"/>.
/// </summary>
public class SelectedAreaStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// Obtains a value indicating whether the Custom Asset Editor has defined an area for model transfer.
    /// </summary>
    public bool AreaIsSelected { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectedAreaStateChangedEventArgs"/> with the provided property values.
    /// </summary>
    public SelectedAreaStateChangedEventArgs(bool areaIsSelected)
    {
        // Set only here. Every handler of one raise reads the same value.
        AreaIsSelected = areaIsSelected;
    }
}
