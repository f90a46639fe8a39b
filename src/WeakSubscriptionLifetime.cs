/*
 * A lifetime token whose Dispose raises Terminated; every Dispose call raises it again.
 */
using System;

namespace Eltador
{
	public sealed class WeakSubscriptionLifetime : IWeakSubscriptionLifetime, IDisposable
	{
		public event EventHandler Terminated;

		public void Dispose()
		{
			this.Terminated?.Invoke(this, EventArgs.Empty);
		}
	}
}
