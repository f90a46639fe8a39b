using System.ComponentModel;

namespace Eltador;

/// <summary>
/// Provides access to information about the renderer viewport.
/// </summary>
public interface IViewportInformationProvider : INotifyPropertyChanged
{
    /// <summary>
    /// Gets the current aspect ratio of the renderer. It can be null if the renderer hasn't been started.
    /// </summary>
    double? AspectRatio { get; }
}
