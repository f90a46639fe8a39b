/*
 * Event data whose Mode and IsAvailable are read from the wrapped application mode state on every
 * access rather than stored here.
 */
using System;

namespace Eltador
{
	public class GuiModeAvailabilityChangedEventArgs : EventArgs
	{
		private readonly IApplicationModeState _applicationModeState;

		public GuiMode Mode => _applicationModeState.GuiMode;

		public bool IsAvailable => _applicationModeState.IsAvailable;

		public GuiModeAvailabilityChangedEventArgs(IApplicationModeState applicationModeState)
		{
			_applicationModeState = applicationModeState;
		}
	}
}
