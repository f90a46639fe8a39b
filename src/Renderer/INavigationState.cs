using System.ComponentModel;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// Setting ActiveMode while a restriction exists throws ArgumentException, so check
    /// IsModeLocked before assigning it.
    /// </summary>
    public interface INavigationState : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the current active move navigation mode or sets an algorithm to use within viewport.
        /// </summary>
        /// <exception cref="System.ArgumentException">
        /// Throws an argument exception if the setter is called and a restricted state exists.
        /// </exception>
        EltadorAPI.MovementMode ActiveMode { get; set; }

        /// <summary>
        /// Gets a flag indicating whether <see cref="ActiveMode"/> is locked.
        /// </summary>
        bool IsModeLocked { get; }
    }
}
