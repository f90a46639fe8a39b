/*
 * Maps each supported PanoramaResolution member to its pixel size as text, so _4096 gives "4096".
 * Any other value, including an undefined cast number, throws ArgumentOutOfRangeException.
 */
using System;
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
	public class PanoramaResolutionConverter<TSetting> : ISingleValueObjectConverter<TSetting, PanoramaResolution>
		where TSetting : ISingleValueObject<PanoramaResolution>
	{
		public object Convert(PanoramaResolution value)
		{
			switch (value)
			{
				case PanoramaResolution._2048:
					return "2048";

				case PanoramaResolution._4096:
					return "4096";

				case PanoramaResolution._8192:
					return "8192";

				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}
	}
}
