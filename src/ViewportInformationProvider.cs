/*
 * Holds a nullable viewport aspect ratio and raises PropertyChanged for AspectRatio when it
 * changes, including to or from null.
 */
namespace Eltador
{
	public class ViewportInformationProvider : ObservableObject, IViewportInformationProvider
	{
		private double? _aspectRatio;

		public double? AspectRatio
		{
			get
			{
				return _aspectRatio;
			}
			set
			{
				SetProperty(ref _aspectRatio, value);
			}
		}
	}
}
