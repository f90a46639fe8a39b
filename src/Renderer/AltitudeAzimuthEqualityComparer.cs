/*
 * Treats two sun positions as equal when they have the same runtime type, altitude and azimuth;
 * their other members are ignored.
 */
using Eltador.RendererApi;
using System.Collections.Generic;

namespace Eltador.Renderer
{
	/// <summary>
	/// Equality over altitude and azimuth only.
	/// </summary>
	public sealed class AltitudeAzimuthEqualityComparer : IEqualityComparer<ExplicitSunPosition>
	{
		public bool Equals(ExplicitSunPosition? x, ExplicitSunPosition? y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}

			// A derived type never equals its base type, even when the angles match.
			if (x is null || y is null || x.GetType() != y.GetType())
			{
				return false;
			}

			return x.Altitude.Equals(y.Altitude) && x.Azimuth.Equals(y.Azimuth);
		}

		public int GetHashCode(ExplicitSunPosition obj) => HashCode.Combine(obj.Altitude, obj.Azimuth);
	}
}
