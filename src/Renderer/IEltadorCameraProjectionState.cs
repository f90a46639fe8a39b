using System.ComponentModel;
using Eltador.BasicTypes;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    using static EltadorAPI;

    /// <summary>
    /// An interface for a local state manager that observes projection mode changes, manages a state based on the
    /// projection mode and informs subscribers via the <see cref="INotifyPropertyChanged"/> event on state changes.
    /// </summary>
    public interface IEltadorCameraProjectionState : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a flag indicating whether the current projection mode is the orthographic mode.
        /// </summary>
        bool IsInOrthographicMode { get; }

        /// <summary>
        /// Gets a flag indicating whether the current projection mode is the two point mode.
        /// </summary>
        bool IsInTwoPointMode { get; }
        /// <summary>
        /// Gets a flag indicating whether the current projection mode is the perspective mode.
        /// </summary>
        bool IsInPerspectiveMode { get; }

        /// <summary>
        /// Sets the given projection mode as the current camera projection mode.
        /// </summary>
        /// <param name="projectionMode">The new projection mode.</param>
        void SetToProjectionMode(ProjectionModes projectionMode);

        /// <summary>
        /// Gets the current projection mode.
        /// </summary>
        /// <returns>The current projection mode.</returns>
        ProjectionModes GetProjectionMode();
    }
}
