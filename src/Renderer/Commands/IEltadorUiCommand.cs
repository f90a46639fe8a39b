using System.ComponentModel;
using System.Windows.Input;

namespace Eltador.Renderer.Commands
{
    /// <summary>
    /// Represents a command defined in Eltador.
    /// </summary>
    public interface IEltadorUiCommand : ICommand, INotifyPropertyChanged
    {
        /// <summary>
        /// Title, ToolTip and IsActive raise PropertyChanged so bound UI stays in step.
        /// </summary>
        string Title { get; }
        
        string ToolTip { get; }

        bool IsActive { get; }
    }
}
