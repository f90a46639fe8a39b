/*
 * Observer interface exposing one event that carries changed date parameters.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer;

public interface IRendererSunAndLocationObserver
{
    event EventHandler<DateParamsChangedEventArgs> DateParamsChanged;
}
