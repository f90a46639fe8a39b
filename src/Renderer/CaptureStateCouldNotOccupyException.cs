/*
 * Exception whose message is the occupying capture state string passed in.
 */
using System;

namespace Eltador.Renderer
{
	public class CaptureStateCouldNotOccupyException : Exception
	{
		public CaptureStateCouldNotOccupyException(string occupyingState)
			: base(occupyingState)
		{
		}
	}
}
