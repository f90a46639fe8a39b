/*
 * Scales a float setting by a factor fixed at construction. With a factor of 2, a value of 1.5
 * becomes 3.
 */
namespace Eltador.EltadorSettings.Converter
{
	public class FactorConverter<TSetting> : ISingleValueObjectConverter<TSetting, float>
		where TSetting : ISingleValueObject<float>
	{
		private readonly float _factor;

		public FactorConverter(float factor)
		{
			_factor = factor;
		}

		public object Convert(float value)
		{
			return value * _factor;
		}
	}
}
