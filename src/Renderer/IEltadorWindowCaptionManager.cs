/*
 * Exposes plain and branded window captions with property change notification.
 */
using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface IEltadorWindowCaptionManager : INotifyPropertyChanged
    {
        string Caption { get; }
        string BrandedCaption { get; }
    }
}
