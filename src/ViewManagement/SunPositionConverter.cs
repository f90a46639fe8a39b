/*
 * Converts sun positions between three representations: CAD view sun positions, the renderer's sun
 * and location settings, and the renderer API's time data. Explicit positions carry azimuth and
 * altitude. Place-and-time positions carry a geographic location and an offset local time.
 * Geographic angles are stored in radians on the CAD side and in degrees on the renderer side, and
 * the conversions translate between them.
 */
using System;
using GlmSharp;
using Eltador.Cad;
using Eltador.Cad.Views;
using Eltador.EltadorViews;
using Eltador.RendererApi;
using Eltador.Screenshot;
using EltadorAPI = Eltador.RendererApi.EltadorAPI;
using ExplicitSunPosition = Eltador.Cad.Views.ExplicitSunPosition;

namespace Eltador.ViewManagement
{
    public static class SunPositionConverter
    {
        public static Renderer.SunAndLocationSettings ToSunAndLocationSettings(ViewData viewData)
        {
            // The base conversion is applied first, then its FullTimeData is replaced with the
            // view's SunOverride.
            var result = ToSunAndLocationSettings(viewData.SunAndLocation);
            result.FullTimeData = viewData.SunOverride;
            return result;
        }

        public static Renderer.SunAndLocationSettings ToSunAndLocationSettings(SunPosition sunPosition)
        {
            // Type patterns do not match null, so a null or unknown position falls through to a
            // new, unset settings object.
            switch (sunPosition)
            {
                case ExplicitSunPosition explicitSun:
                    // The explicit case starts from the default settings and replaces only the
                    // sun. The place-and-time case builds settings holding just a date-time and a
                    // location.
                    var settings = Renderer.SunAndLocationSettings.Default;
                    settings.ExplicitSun = CreateExplicitSun(explicitSun);
                    return settings;
                case PlaceAndTimeSunPosition placeAndTimeSun:
                    return new Renderer.SunAndLocationSettings
                    {
                        DateTime = placeAndTimeSun.LocalTime.DateTime,
                        Location = CreateProjectLocation(placeAndTimeSun)
                    };
                default:
                    return new Renderer.SunAndLocationSettings();
            }
        }

        private static ProjectLocation CreateProjectLocation(PlaceAndTimeSunPosition placeAndTimeSun)
        {
            // Latitude and longitude are converted from radians to degrees, while NorthAngle is
            // copied unchanged. TimeZone is the offset in hours, for example +05:30 gives 5.5.
            return new ProjectLocation
            {
                Longitude = Calculator.RadianToDegree(placeAndTimeSun.GeoLocation.Longitude),
                Latitude = Calculator.RadianToDegree(placeAndTimeSun.GeoLocation.Latitude),
                NorthAngle = placeAndTimeSun.GeoLocation.NorthAngle,
                TimeZone = placeAndTimeSun.LocalTime.Offset.TotalHours
            };
        }

        private static RendererApi.ExplicitSunPosition CreateExplicitSun(ExplicitSunPosition explicitSun)
        {
            return new RendererApi.ExplicitSunPosition
            {
                Altitude = explicitSun.Altitude,
                Azimuth = explicitSun.Azimuth
            };
        }

        public static SunPosition FromTimeData(EltadorAPI.TimeData date)
        {
            switch (date.sunMode)
            {
                case EltadorAPI.SunMode.GEOGRAPHIC:
                    return new PlaceAndTimeSunPosition
                    {
                        GeoLocation = new GeoLocation
                        {
                            Latitude = Calculator.DegreeToRadian(date.latitude),
                            Longitude = Calculator.DegreeToRadian(date.longitude),
                            NorthAngle = 0,
                        },
                        LocalTime = new DateTimeOffset(date.year, date.month, date.day, 0, 0, 0, TimeSpan.FromHours(date.diffHoursToGMT)) + TimeSpan.FromHours(date.hour)
                    };
                case EltadorAPI.SunMode.VECTOR:
                    // The sun vector is normalized before conversion, so only its direction
                    // matters.
                    var azAlt = SunSettingsConverter.ConvertToAzimuthAndAltitude(new dvec3(date.sunX, date.sunY,date.sunZ).Normalized, 0);
                    return new ExplicitSunPosition { Azimuth = azAlt.Azimuth, Altitude = azAlt.Altitude };
                default:
                    throw new ArgumentOutOfRangeException(nameof(date), "Invalid sun mode");
            }
        }
        /// <summary>
        /// Uses the same vector-to-angles conversion as the VECTOR mode of FromTimeData, always
        /// producing an explicit position.
        /// </summary>
        public static SunPosition ToCadSunPosition(this ViewSunPosition viewSunPosition)
        {
            var azAlt = SunSettingsConverter.ConvertToAzimuthAndAltitude(new dvec3(viewSunPosition.SunX, viewSunPosition.SunY, viewSunPosition.SunZ).Normalized, 0);
            return new ExplicitSunPosition { Azimuth = azAlt.Azimuth, Altitude = azAlt.Altitude };
        }
    }
}
