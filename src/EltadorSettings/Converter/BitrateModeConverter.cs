/*
 * Turns a BitrateMode setting into its numeric value as text, using the "D" format.
 */
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
	public class BitrateModeConverter<TSetting> : ISingleValueObjectConverter<TSetting, BitrateMode>
		where TSetting : ISingleValueObject<BitrateMode>
	{
		public object Convert(BitrateMode value)
		{
			return value.ToString("D");
		}
	}
}
