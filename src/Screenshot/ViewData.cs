using Eltador.Cad.Views;
using Eltador.RendererApi;

namespace Eltador.Screenshot;

/// <summary>
/// The sun of one view to render: the document's sun and location, and the view's own sun when
/// it overrides them.
/// </summary>
public class ViewData
{
	public SunPosition SunAndLocation { get; set; }

	public EltadorAPI.TimeData? SunOverride { get; set; }
}
