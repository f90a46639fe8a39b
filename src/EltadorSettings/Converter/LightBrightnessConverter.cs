/*
 * Turns a brightness percentage into a fourth-power curve and returns it as a double. For example,
 * 50 becomes 0.5 and then 0.0625.
 */
using System;

namespace Eltador.EltadorSettings.Converter
{
	public class LightBrightnessConverter<TSetting> : ISingleValueObjectConverter<TSetting, float>
		where TSetting : ISingleValueObject<float>
	{
		private const float PercentageFactor = 0.01f;
		private const float LightBrightnessExp = 4.0f;

		public object Convert(float value)
		{
			return Math.Pow(value * PercentageFactor, LightBrightnessExp);
		}
	}
}
