/*
 * Maps each FramesPerSecond member to its rate as decimal text, so _60 gives "60". Any other value
 * throws ArgumentOutOfRangeException. The nested SettingConverter lets setting objects reuse this
 * mapping through the converter interface.
 */
using System;
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
	public static class FramesPerSecondConverter
	{
		public static string Convert(FramesPerSecond value)
		{
			switch (value)
			{
				case FramesPerSecond._25:
					return "25";

				case FramesPerSecond._30:
					return "30";

				case FramesPerSecond._60:
					return "60";

				case FramesPerSecond._120:
					return "120";

				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		public class SettingConverter<TSetting> : ISingleValueObjectConverter<TSetting, FramesPerSecond>
			where TSetting : ISingleValueObject<FramesPerSecond>
		{
			public object Convert(FramesPerSecond value)
			{
				return FramesPerSecondConverter.Convert(value);
			}
		}
	}
}
