using System.ComponentModel;

namespace Eltador.Renderer
{
    /// <summary>
    /// Shared guard for capture modes. Call Occupy only while IsAvailable is true, otherwise it
    /// raises an error. Setting State to NotCapturing throws, so use Release instead. Release does
    /// not fail when nothing is occupied, so it can be called in cleanup paths.
    /// </summary>
    public interface IApiCaptureState : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a flag indicating whether the state is available to start a process using <see cref="Occupy"/>.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets or sets the capture state.
        /// </summary>
        /// <remarks>Throws errors if set to <see cref="CaptureStates.NotCapturing"/>. Use <see cref="Release"/> instead.</remarks>
        CaptureStates State { get; set; }

        /// <summary>
        /// Gets a description of <see cref="State" />.
        /// </summary>
        string StateName { get; }
        
        /// <summary>
        /// Puts the capture state to the given capture state when <see cref="IsAvailable"/> is true. Otherwise raises an error.
        /// </summary>
        /// <param name="state">The state to occupy, must be different from <see cref="CaptureStates.NotCapturing"/>.</param>
        void Occupy(CaptureStates state);
        
        /// <summary>
        /// Releases the state management to <see cref="CaptureStates.NotCapturing"/> and will not raise an error if release is called when state is no occupied.
        /// </summary>
        /// <param name="state">The state to release.</param>
        void Release(CaptureStates state);
    }
}
