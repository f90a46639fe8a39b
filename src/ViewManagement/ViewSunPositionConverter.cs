using Eltador.EltadorViews;
using Eltador.RendererApi;

namespace Eltador.ViewManagement;

public static class ViewSunPositionConverter
{
	/// <summary>
	/// The renderer's time data for a view's explicit sun: vector mode with the stored direction.
	/// </summary>
	public static EltadorAPI.TimeData ToTimeData(ViewSunPosition sunPosition)
	{
		return new EltadorAPI.TimeData
		{
			sunMode = EltadorAPI.SunMode.VECTOR,
			sunX = (float)sunPosition.SunX,
			sunY = (float)sunPosition.SunY,
			sunZ = (float)sunPosition.SunZ
		};
	}
}
