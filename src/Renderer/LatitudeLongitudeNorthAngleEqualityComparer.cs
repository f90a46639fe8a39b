/*
 * Treats two project locations as equal when their runtime types and their latitude, longitude,
 * north angle and time zone all match; other members are ignored.
 */
using Eltador.RendererApi;
using System.Collections.Generic;

namespace Eltador.Renderer
{
	public sealed class LatitudeLongitudeNorthAngleEqualityComparer : IEqualityComparer<ProjectLocation>
	{
		public bool Equals(ProjectLocation? x, ProjectLocation? y)
		{
			if (ReferenceEquals(x, y))
			{
				return true;
			}

			if (ReferenceEquals(x, null))
			{
				return false;
			}

			if (ReferenceEquals(y, null))
			{
				return false;
			}

			if (x.GetType() != y.GetType())
			{
				return false;
			}

			return x.Latitude.Equals(y.Latitude) && x.Longitude.Equals(y.Longitude) && x.NorthAngle.Equals(y.NorthAngle) && x.TimeZone.Equals(y.TimeZone);
		}

		public int GetHashCode(ProjectLocation obj)
		{
			// Combines the same four members with multiply-by-397 and XOR, letting overflow wrap,
			// so locations that compare equal get equal hashes.
			unchecked
			{
				var hashCode = obj.Latitude.GetHashCode();
				hashCode = (hashCode * 397) ^ obj.Longitude.GetHashCode();
				hashCode = (hashCode * 397) ^ obj.NorthAngle.GetHashCode();
				hashCode = (hashCode * 397) ^ obj.TimeZone.GetHashCode();
				return hashCode;
			}
		}
	}
}
