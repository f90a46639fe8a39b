/*
 * Describes how the sun is positioned for a scene: either an explicit altitude and azimuth, or a
 * date and time at a project location. ToSceneTimeParams turns these into renderer parameters, and
 * ValueComparer compares two settings by value.
 */
using Eltador.RendererApi;
using static Eltador.RendererApi.EltadorAPI;
using System;
using System.Collections.Generic;

namespace Eltador.Renderer;

public class SunAndLocationSettings
{
    /// <summary>
    /// Shared by the nested comparer, so that locations and sun positions are compared by value
    /// rather than by reference.
    /// </summary>
    private static readonly IEqualityComparer<ProjectLocation> ProjectLocationComparer = new LatitudeLongitudeNorthAngleEqualityComparer();
    private static readonly IEqualityComparer<ExplicitSunPosition> ExplicitSunPositionComparer = new AltitudeAzimuthEqualityComparer();

    public ProjectLocation Location { get; set; }
    public DateTime? DateTime { get; set; }
    public ExplicitSunPosition ExplicitSun { get; set; }
    public TimeData? FullTimeData { get; set; }

    static DateTime DefaultDate => new(2017, 8, 1, hour: 12, minute: 0, second: 0);

    static ProjectLocation DefaultLocation => new() { Latitude = 12, Longitude = 50, NorthAngle = 0, TimeZone = 0 };

    /// <summary>
    /// Each access builds a new instance, so callers can change the result without affecting later
    /// defaults.
    /// </summary>
    public static SunAndLocationSettings Default => new SunAndLocationSettings()
        { DateTime = DefaultDate, Location = DefaultLocation };

    public SceneTimeParams ToSceneTimeParams()
    {
        // An explicit sun takes precedence over any date. Location must be non-null here, because
        // its NorthAngle is used to orient the sun vector.
        if (ExplicitSun != null)
        {
            var sunVector = ExplicitSun.ToSunVector(Location.NorthAngle);
            return new SceneTimeParams
            {
                SunMode = SunMode.EXPLICIT_VECTOR,
                SunX = sunVector.x,
                SunY = sunVector.y,
                SunZ = sunVector.z
            };
        }

        // If no date is set, the current local time is used, so the result depends on when the
        // method is called.
        var dateTime = DateTime ?? System.DateTime.Now;
        // Hour is fractional: a time of 14:30 gives TotalHours 14.5.
        return new SceneTimeParams
        {
            SunMode = SunMode.CALCULATE_FROM_TIMEDATE,
            Year = dateTime.Year,
            Month = dateTime.Month,
            Day = dateTime.Day,
            Hour = (float)dateTime.TimeOfDay.TotalHours
        };
    }

    /// <summary>
    /// Compares only Location, DateTime and ExplicitSun. FullTimeData does not take part in Equals
    /// or GetHashCode.
    /// </summary>
    private sealed class LocationTimeExplicitSunEqualityComparer : IEqualityComparer<SunAndLocationSettings>
    {
        public bool Equals(SunAndLocationSettings x, SunAndLocationSettings y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (ReferenceEquals(x, null)) return false;
            if (ReferenceEquals(y, null)) return false;
            if (x.GetType() != y.GetType()) return false;
            return ProjectLocationComparer.Equals(x.Location, y.Location) && x.DateTime.Equals(y.DateTime) && ExplicitSunPositionComparer.Equals(x.ExplicitSun, y.ExplicitSun);
        }

        public int GetHashCode(SunAndLocationSettings obj)
        {
            unchecked
            {
                // A null Location or a null ExplicitSun contributes 0 to the hash. The
                // multiply-by-397 steps overflow freely inside unchecked.
                var hashCode = (obj.Location != null ? ProjectLocationComparer.GetHashCode(obj.Location) : 0);
                hashCode = (hashCode * 397) ^ obj.DateTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (obj.ExplicitSun != null ? ExplicitSunPositionComparer.GetHashCode(obj.ExplicitSun) : 0);
                return hashCode;
            }
        }
    }

    public static IEqualityComparer<SunAndLocationSettings> ValueComparer { get; } = new LocationTimeExplicitSunEqualityComparer();
}
