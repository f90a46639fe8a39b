/*
 * Change-notifying flag telling whether ray-traced sun shadows are available.
 */
using System.ComponentModel;

namespace Eltador.Renderer
{
    public interface IRendererRayTracedSunShadowsState : INotifyPropertyChanged
    {
        bool IsAvailable { get; }
    }
}
