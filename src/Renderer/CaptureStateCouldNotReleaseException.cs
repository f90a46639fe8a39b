/*
 * Exception whose message is the releasable capture state string passed in.
 */
using System;

namespace Eltador.Renderer
{
	public class CaptureStateCouldNotReleaseException : Exception
	{
		public CaptureStateCouldNotReleaseException(string releasableState)
			: base(releasableState)
		{
		}
	}
}
