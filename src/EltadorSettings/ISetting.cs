/*
 * Exposes a change-notifying Value and also notifies of its own property changes.
 */
using System.ComponentModel;

namespace Eltador.EltadorSettings
{
    public interface ISetting<out T> : INotifyPropertyChanged where T : INotifyPropertyChanged
    {
        T Value { get; }
    }
}
