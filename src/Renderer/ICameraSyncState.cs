using System.ComponentModel;
using Eltador.Cad.Views;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.Renderer
{
    using BasicTypes;

    /// <summary>
    /// Links the host application camera and the renderer viewport. Each Overwritten value is null
    /// when no override is active, so null means the host application's own value is used. Set
    /// SyncHostAppToEltadorRequested to ask for a host camera sync as soon as possible.
    /// SyncHostAppToEltador is false while Eltador is disabled or its navigation is locked, so
    /// syncs are skipped then. GetOverwrittenProjectionMode returns null unless a built-in command
    /// of the host application changed the projection mode.
    /// </summary>
    public interface ICameraSyncState : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a flag indicating whether Eltador is enabled and not locked in its navigation to sync to host application camera.
        /// </summary>
        public bool SyncHostAppToEltador { get; }
        
        /// <summary>
        /// Gets or sets a flag indicating whether a synchronization of host application camera should be retrieved as soon as possible.
        /// </summary>
        public bool SyncHostAppToEltadorRequested { get; set; }

        /// <summary>
        /// Gets the current user overwritten field of view if available. If not, then <c>null</c> is returned.
        /// </summary>
        public FieldOfView? OverwrittenFieldOfView { get; }

        /// <summary>
        /// Gets the host application overwritten two-point perspective setting if alias and switch-two-point-perspective-via-alias are set. If not, then <c>null</c> is returned.
        /// </summary>
        public bool? OverwrittenTwoPointPerspective { get; }

        /// <summary>
        /// Gets the host application overwritten orthographic window if alias and switch-two-point-perspective-via-alias are set. If not, then <c>null</c> is returned.
        /// </summary>
        public vec4? OverwrittenOrthographicWindow { get; }

        /// <summary>
        /// Sets the given camera to the underlying viewport.
        /// </summary>
        /// <param name="camera">The camera to apply to the underlying viewport.</param>
        /// <param name="transitionFlags">Optional flags to indicate which transition behavior could be used.</param>
        void SetCamera(Camera camera, CameraTransitionFlags transitionFlags);

        /// <summary>
        /// Gets the overwritten projection mode if the host application has overwritten the projection mode by using a builtin-command.
        /// </summary>
        /// <returns>Returns the overwritten projection mode if existing; <c>null</c> otherwise.</returns>
        ProjectionModes? GetOverwrittenProjectionMode();
    }
}
