using System;
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
	public static class SettingsResolutionConverter
	{
		/// <summary>
		/// Returns null for WINDOW; for CUSTOM with an aspect ratio, y follows from x and is
		/// clamped to 64..8192, with x then worked out again, for example x=1920 at 16:9 gives
		/// 1080.
		/// </summary>
		public static Tuple<uint, uint> ConvertResolution(ScreenshotResolution resolution, uint x, uint y, double? aspectRatio)
		{
			switch (resolution)
			{
				case ScreenshotResolution.WINDOW:
					return null;

				case ScreenshotResolution._1024:
					return new Tuple<uint, uint>(1024, 768);

				case ScreenshotResolution.HD:
					return new Tuple<uint, uint>(1280, 720);

				case ScreenshotResolution.FULL_HD:
					return new Tuple<uint, uint>(1920, 1080);

				case ScreenshotResolution.ULTRA_HD:
					return new Tuple<uint, uint>(3840, 2160);

				case ScreenshotResolution.CUSTOM:
					if (aspectRatio.HasValue)
					{
						// update y dependent on the aspect ratio and the current x setting
						y = (uint)Math.Round(x / aspectRatio.Value);

						// 8192 is the current max resolution of the file writer, restrict the affected values
						if (y > 8192)
						{
							y = 8192;
							x = (uint)Math.Round(y * aspectRatio.Value);
						}
						else if (y < 64)
						{
							y = 64;
							x = (uint)Math.Round(y * aspectRatio.Value);
						}
					}

					return new Tuple<uint, uint>(x, y);
				default:
					throw new Exception();
			}
		}
	}
}
