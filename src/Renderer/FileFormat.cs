/*
 * Describes image formats by display title and extensions, with fixed instances and three lists:
 * screenshot formats, alpha-capable screenshot formats and all known formats. The first extension
 * of each format is its default. FromExtension searches every known format, ignoring case and
 * leading dots. The screenshot picker entries for Avalonia's file dialog are built from the
 * screenshot list.
 */
using Avalonia.Platform.Storage;
using Eltador;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Eltador.Renderer
{
	public class FileFormat : ObservableObject
	{
		public static FileFormat Png { get; } = new FileFormat("Portable Network Graphics", "png");
		public static FileFormat Jpg { get; } = new FileFormat("JPEG Image", "jpg", "jpeg", "jpe");
		public static FileFormat Bmp { get; } = new FileFormat("Windows Bitmap", "bmp");
		public static FileFormat Tiff { get; } = new FileFormat("Tagged Image File", "tif", "tiff");
		public static FileFormat Tga { get; } = new FileFormat("Targa File", "tga");
		public static FileFormat Exr { get; } = new FileFormat("OpenEXR", "exr");

		/// <summary>
		/// Bmp and Tiff are recognised by FromExtension but are not offered for screenshots.
		/// </summary>
		public static IEnumerable<FileFormat> ScreenshotFormats { get; } = [Png, Jpg, Exr, Tga];
		public static IEnumerable<FileFormat> ScreenshotFormatsSupportingAlphaChannel { get; } = [Png, Exr, Tga];
		private static IEnumerable<FileFormat> AllFormats { get; } = [Png, Jpg, Bmp, Tiff, Exr, Tga];

		public static IEnumerable<string> ScreenshotFormatExtensions => ScreenshotFormats.Select(f => f.Extension);

		/// <summary>
		/// A new list is built on each read. Jpg, for example, gets the patterns "*.jpg", "*.jpeg"
		/// and "*.jpe".
		/// </summary>
		public static IEnumerable<FilePickerFileType> ScreenshotFilePickerFileTypes => ScreenshotFormats.Select(ff =>
		{
			return new FilePickerFileType(ff.Title)
			{
				Patterns = ff.Extensions.Select(ext => $"*.{ext}").ToList(),
				AppleUniformTypeIdentifiers = new[] { "public.image" },
				MimeTypes = ["image/*"]
			};
		}).ToList();

		public FileFormat(string title, params string[] extensions)
		{
			Title = title;
			Extensions = extensions;
		}

		public string Title { get; }
		public string[] Extensions { get; }
		/// <summary>
		/// A format built with no extensions would throw IndexOutOfRangeException here.
		/// </summary>
		public string Extension => Extensions[0];

		public static FileFormat? FromExtension(string? extension)
		{
			if (extension == null)
			{
				return null;
			}

			// TrimStart removes every leading dot, so ".JPEG" and "jpeg" both resolve to Jpg.
			var extensionWithoutDot = extension.TrimStart('.');

			foreach (var fileFormat in AllFormats)
			{
				foreach (var ext in fileFormat.Extensions)
				{
					if (ext.Equals(extensionWithoutDot, System.StringComparison.InvariantCultureIgnoreCase))
					{
						return fileFormat;
					}
				}
			}

			// An unknown extension gives null.
			return null;
		}
	}
}
