/*
 * Signed angle in degrees from vector1 to vector2, found with atan2 of their cross and dot
 * products. For example, (1,0) to (0,1) gives 90, and the reverse gives -90.
 */
using System;
using Avalonia;

namespace Eltador
{
	public class MathUtilities
	{
		public static double AngleBetween(Vector vector1, Vector vector2)
		{
			double y = vector1.X * vector2.Y - vector2.X * vector1.Y;
			double x = vector1.X * vector2.X + vector1.Y * vector2.Y;
			return Math.Atan2(y, x) * (180.0 / Math.PI);
		}
	}
}
