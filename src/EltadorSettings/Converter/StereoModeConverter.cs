/*
 * Turns a StereoMode setting into its numeric value as text, using the "D" format.
 */
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
	public class StereoModeConverter<TSetting> : ISingleValueObjectConverter<TSetting, StereoMode>
		where TSetting : ISingleValueObject<StereoMode>
	{
		public object Convert(StereoMode value)
		{
			return value.ToString("D");
		}
	}
}
