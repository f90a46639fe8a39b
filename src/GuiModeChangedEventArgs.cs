/*
 * Immutable event data carrying the GUI mode before and after a change, set once in the
 * constructor.
 */
using System;

namespace Eltador
{
	public class GuiModeChangedEventArgs : EventArgs
	{
		public GuiMode OldMode { get; }

		public GuiMode NewMode { get; }

		public GuiModeChangedEventArgs(GuiMode oldMode, GuiMode newMode)
		{
			OldMode = oldMode;
			NewMode = newMode;
		}
	}
}
