/*
 * Sends sun, location and date settings to the renderer's sun-and-location API. Both public
 * methods return early when live updates are off unless ignoreLiveUpdateState is true. They open
 * an API scope for the duration of the call and do nothing when the API is unavailable.
 */
using Eltador.Renderer;
using Eltador.WorldTransfer;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.RendererApi;

public class SunSettingsUpdater
{
    private readonly IEltadorInstance _eltadorInstance;
    private readonly ILiveUpdatesState _liveUpdatesState;

    public SunSettingsUpdater(IEltadorInstance eltadorInstance, ILiveUpdatesState liveUpdatesState)
    {
        _eltadorInstance = eltadorInstance;
        _liveUpdatesState = liveUpdatesState;
    }

    public void SendSunAndLocation(SunAndLocationSettings sunPosition, bool ignoreLiveUpdateState = false)
    {
        if (sunPosition is null) return;

        if (!ignoreLiveUpdateState && !_liveUpdatesState.LiveUpdatesEnabled) return;
        using var scope = _eltadorInstance.BeginApiScope();

        if (scope.TryGetSunAndLocationApi(out var sunAndLocationApi))
        {
            SendSunAndLocationSettings(sunAndLocationApi, sunPosition);
        }
    }

    public void SendTimeData(TimeData timeData, bool ignoreLiveUpdateState = false)
    {
        if (!ignoreLiveUpdateState && !_liveUpdatesState.LiveUpdatesEnabled) return;
        using var scope = _eltadorInstance.BeginApiScope();

        if (scope.TryGetSunAndLocationApi(out var sunAndLocationApi))
        {
            sunAndLocationApi.SetFullDate(ref timeData);
        }
    }

    /// <summary>
    /// Settings are applied by precedence. Full time data wins and nothing else is sent. Otherwise
    /// a location and an explicit sun are sent together. Otherwise the location and the date/time
    /// are each sent if present. Example: Location set, ExplicitSun null and DateTime set gives
    /// SetProjectLocation, then SetDateAndTime.
    /// </summary>
    private static void SendSunAndLocationSettings(IEltadorSunAndLocationApi api, SunAndLocationSettings sunPosition)
    {
        if (sunPosition.FullTimeData is not null)
        {
            // Copied into a local because SetFullDate takes its argument by ref.
            var timeData = sunPosition.FullTimeData.Value;
            api.SetFullDate(ref timeData);
            return;
        }
        if (sunPosition.Location is not null && sunPosition.ExplicitSun is not null)
        {
            api.SetExplicitSun(sunPosition.Location, sunPosition.ExplicitSun);
        }
        else
        {
            if (sunPosition.Location is not null)
            {
                api.SetProjectLocation(sunPosition.Location);
            }

            if (sunPosition.DateTime is not null)
            {
                api.SetDateAndTime(sunPosition.DateTime.Value);
            }
        }
    }
}
