/*
 * Holds the current viewport context and raises PropertyChanged for Context only when the new
 * value is not equal to the old one.
 */
using Eltador.Cad.RenderingSync;

namespace Eltador
{
	public class ViewportContextProvider : ObservableObject
	{
		private ViewportContext _context;

		public ViewportContext Context
		{
			get
			{
				return _context;
			}
			set
			{
				SetProperty(ref _context, value);
			}
		}
	}
}
