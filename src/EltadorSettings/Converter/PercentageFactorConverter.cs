/*
 * Turns a percentage into a float fraction, so 25 becomes 0.25.
 */
namespace Eltador.EltadorSettings.Converter
{
	public class PercentageFactorConverter<TSetting> : ISingleValueObjectConverter<TSetting, float>
		where TSetting : ISingleValueObject<float>
	{
		public object Convert(float value)
		{
			return value * 0.01f;
		}
	}
}
