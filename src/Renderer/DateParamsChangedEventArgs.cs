/*
 * Event data carrying the renderer API time data for a change of date parameters.
 */
using Eltador.RendererApi;
using System;

namespace Eltador.Renderer
{
	public class DateParamsChangedEventArgs : EventArgs
	{
		public EltadorAPI.TimeData DateParams { get; }

		public DateParamsChangedEventArgs(EltadorAPI.TimeData dateParams)
		{
			DateParams = dateParams;
		}
	}
}
