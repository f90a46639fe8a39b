/*
 * Splits an AnchorPoint into its horizontal or vertical part for Avalonia bindings. Convert
 * chooses the axis from the binding's target type and throws NotSupportedException for any other
 * target type. ConvertBack is not supported. The two static mappers are public so that code can
 * call them directly, and Instance is a shared converter for bindings.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Eltador.BasicTypes;

namespace Eltador.EltadorSettings.Converter
{
	public class AnchorPointToAlignmentConverter : IValueConverter
	{
		#region IValueConverter Members

		public Object Convert(
			Object value,
			Type targetType,
			Object parameter,
			CultureInfo culture)
		{
			// The cast throws if the bound value is null or is not an AnchorPoint.
			var anchor = (AnchorPoint)value;

			if (targetType == typeof(VerticalAlignment))
			{
				return ConvertToVertical(anchor);
			}

			if (targetType == typeof(HorizontalAlignment))
			{
				return ConvertToHorizontal(anchor);
			}

			throw new NotSupportedException();
		}

		public Object ConvertBack(
			Object value,
			Type targetType,
			Object parameter,
			CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion

		public AnchorPointToAlignmentConverter()
		{
		}

		#region Instance

		public static AnchorPointToAlignmentConverter Instance { get; } = new AnchorPointToAlignmentConverter();

		#endregion

		#region Public Methods

		public static HorizontalAlignment ConvertToHorizontal(AnchorPoint value)
		{
			// Only the column part of the name decides the result, so TOP_LEFT and BOTTOM_LEFT
			// both give Left. Any value outside the nine named points throws.
			switch (value)
			{
				case AnchorPoint.CENTER_LEFT:
				case AnchorPoint.TOP_LEFT:
				case AnchorPoint.BOTTOM_LEFT:
					return HorizontalAlignment.Left;

				case AnchorPoint.CENTER_CENTER:
				case AnchorPoint.TOP_CENTER:
				case AnchorPoint.BOTTOM_CENTER:
					return HorizontalAlignment.Center;

				case AnchorPoint.CENTER_RIGHT:
				case AnchorPoint.TOP_RIGHT:
				case AnchorPoint.BOTTOM_RIGHT:
					return HorizontalAlignment.Right;

				default:
					throw new NotImplementedException();
			}
		}

		public static VerticalAlignment ConvertToVertical(AnchorPoint value)
		{
			// Only the row part decides the result, so CENTER_RIGHT gives Center. Any value
			// outside the nine named points throws.
			switch (value)
			{
				case AnchorPoint.TOP_CENTER:
				case AnchorPoint.TOP_LEFT:
				case AnchorPoint.TOP_RIGHT:
					return VerticalAlignment.Top;

				case AnchorPoint.CENTER_CENTER:
				case AnchorPoint.CENTER_LEFT:
				case AnchorPoint.CENTER_RIGHT:
					return VerticalAlignment.Center;

				case AnchorPoint.BOTTOM_CENTER:
				case AnchorPoint.BOTTOM_LEFT:
				case AnchorPoint.BOTTOM_RIGHT:
					return VerticalAlignment.Bottom;

				default:
					throw new NotImplementedException();
			}
		}

		#endregion
	}
}
