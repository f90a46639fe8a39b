using GlmSharp;

namespace Eltador.ViewManagement;

public static class SunSettingsConverter
{
	/// <summary>
	/// The inverse of the renderer's ExplicitSunPosition.ToSunVector: azimuth (0 to 360, clockwise
	/// from north) and altitude in degrees of a unit vector towards the sun, z up, the project's
	/// north being +y turned counterclockwise by northAngle degrees.
	/// </summary>
	public static (double Azimuth, double Altitude) ConvertToAzimuthAndAltitude(dvec3 sunVector, double northAngle)
	{
		var altitude = Calculator.RadianToDegree(Math.Asin(Math.Clamp(sunVector.z, -1, 1)));
		var azimuth = northAngle - Calculator.RadianToDegree(Math.Atan2(-sunVector.x, sunVector.y));
		return ((azimuth % 360 + 360) % 360, altitude);
	}
}
