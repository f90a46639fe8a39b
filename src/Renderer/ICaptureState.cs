using System.ComponentModel;

namespace Eltador.Renderer
{
    /// <summary>
    /// Check IsAvailable before Start; IsRunning stays true until Stop is called or the process
    /// ends.
    /// </summary>
    public interface ICaptureState : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a flag indicating whether to this capture state can be started.
        /// </summary>
        bool IsAvailable { get; }

        /// <summary>
        /// Gets a flag indicating whether the capture state is running.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Starts the process.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the process.
        /// </summary>
        void Stop();
    }
}
