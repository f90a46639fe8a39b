/*
 * Immutable angle in degrees, tagged as horizontal or vertical, built directly or from camera
 * parameters whose field of view is in radians. ToHorizontal and ToVertical return the value
 * unchanged when it already has the requested type. Otherwise they convert through radians using
 * the given aspect ratio.
 */
using Eltador.RendererApi;
using System.Diagnostics;

namespace Eltador.Renderer
{
	/// <summary>
	/// Equals the values of the corresponding <see cref="EltadorAPI.CameraParams"/> object
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay,nq}")]
	public struct FieldOfView
	{
		public FieldOfView(double degrees, EltadorAPI.FovType type)
		{
			Degrees = degrees;
			Type = type;
		}

		public FieldOfView(EltadorAPI.CameraParams cameraParams)
		{
			Degrees = Calculator.RadianToDegree(cameraParams.Fov);
			Type = cameraParams.FovType;
		}

		public double Degrees { get; }

		/// <summary>
		/// Derived from Degrees on each read rather than stored.
		/// </summary>
		public double Radians => Calculator.DegreeToRadian(Degrees);

		public EltadorAPI.FovType Type { get; }

		public FieldOfView ToHorizontal(double aspectRatio)
		{
			if (Type == EltadorAPI.FovType.Horizontal)
			{
				return this;
			}

			return new FieldOfView(Calculator.RadianToDegree(Calculator.FovVerticalToHorizontal(Radians, aspectRatio)), EltadorAPI.FovType.Horizontal);
		}

		public FieldOfView ToVertical(double aspectRatio)
		{
			if (Type == EltadorAPI.FovType.Vertical)
			{
				return this;
			}

			return new FieldOfView(Calculator.RadianToDegree(Calculator.FovHorizontalToVertical(Radians, aspectRatio)), EltadorAPI.FovType.Vertical);
		}

		/// <summary>
		/// The debugger shows, for example, "45.68° Vertical" for 45.678 degrees vertical.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string DebuggerDisplay => $"{Degrees:0.##}° {(Type == EltadorAPI.FovType.Horizontal ? "Horizontal" : "Vertical")}";
	}
}
