/*
 * Observer interface exposing one event carrying changed camera parameters.
 */
using System;
using Eltador.Cad.Views;
using Eltador.RendererApi;

namespace Eltador.Renderer;

public interface IRendererCameraObserver
{
    event EventHandler<CameraParamsChangedEventArgs> CameraParamsChanged;
}
