/*
 * Shorthand factories for Avalonia 2D transform matrices. The centred scale and rotate overloads
 * move the centre to the origin, apply the transform, and then move back, so the centre point
 * stays fixed.
 */
using Avalonia;

namespace Eltador
{
	public static class MatrixUtilities
	{
		public static Matrix Translate(double x, double y)
		{
			return Matrix.CreateTranslation(x, y);
		}

		public static Matrix TranslateX(double x)
		{
			return Matrix.CreateTranslation(x, 0.0);
		}

		public static Matrix TranslateY(double y)
		{
			return Matrix.CreateTranslation(0.0, y);
		}

		public static Matrix Scale(double x, double y)
		{
			return Matrix.CreateScale(x, y);
		}

		public static Matrix ScaleX(double x)
		{
			return Matrix.CreateScale(x, 1.0);
		}

		public static Matrix ScaleY(double y)
		{
			return Matrix.CreateScale(1.0, y);
		}

		public static Matrix Scale(double x, double y, double centerX, double centerY)
		{
			// The factors apply left to right. With centre (10,0) and an x scale of 2, the point
			// (11,0) goes to (1,0), then (2,0), then (12,0), while (10,0) stays put.
			return Matrix.CreateTranslation(0.0 - centerX, 0.0 - centerY) * Matrix.CreateScale(x, y) * Matrix.CreateTranslation(centerX, centerY);
		}

		public static Matrix ScaleX(double x, double centerX)
		{
			// Passing 0 as the unused centre coordinate is harmless, because a scale of 1 on that
			// axis leaves it unchanged.
			return Scale(x, 1.0, centerX, 0.0);
		}

		public static Matrix ScaleY(double y, double centerY)
		{
			return Scale(1.0, y, 0.0, centerY);
		}

		public static Matrix RotateRadians(double radians)
		{
			return Matrix.CreateRotation(radians);
		}

		public static Matrix RotateRadians(double radians, double centerX, double centerY)
		{
			return Matrix.CreateTranslation(0.0 - centerX, 0.0 - centerY) * Matrix.CreateRotation(radians) * Matrix.CreateTranslation(centerX, centerY);
		}

		public static Matrix Rotate(double degrees)
		{
			// Degrees are converted with Matrix.ToRadians before the radian overload runs, so 180
			// becomes π.
			return RotateRadians(Matrix.ToRadians(degrees));
		}

		public static Matrix Rotate(double degrees, double centerX, double centerY)
		{
			return RotateRadians(Matrix.ToRadians(degrees), centerX, centerY);
		}
	}
}
