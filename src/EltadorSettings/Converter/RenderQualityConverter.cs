/*
 * Turns a RenderQuality setting into its numeric value as text, using the "D" format.
 */
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
	public class RenderQualityConverter<TSetting> : ISingleValueObjectConverter<TSetting, RenderQuality>
		where TSetting : ISingleValueObject<RenderQuality>
	{
		public object Convert(RenderQuality value)
		{
			return value.ToString("D");
		}
	}
}
