// Stand-in for the CAD host API (Eltador.Cad.Views): views, their cameras and sun positions, and view events.
using Eltador.Cad.Documents;
using Eltador.Cad.FlatWorld;
using GlmSharp;

namespace Eltador.Cad.Views
{
    public interface ICadView
    {
        string Name { get; }
        ICadDocument Document { get; }
        Task<Camera> GetCameraAsync();
        Task<SunPosition> GetSunPositionAsync();

        /// <summary>Exports the world the view shows, reporting progress from 0 to 100.</summary>
        Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress progress);
    }

    public interface ICadViews
    {
        event EventHandler<ViewChangedEventArgs>? ViewChanged;
        event EventHandler<ViewRemovedEventArgs>? ViewRemoved;

        /// <summary>The views of the document the renderer shows.</summary>
        Task<IEnumerable<ICadView>> GetAllViewsAsync();
    }

    /// <summary>A view changed; OldName is its name before the change.</summary>
    public class ViewChangedEventArgs(ICadView view, string oldName) : EventArgs
    {
        public ICadView View { get; } = view;
        public string OldName { get; } = oldName;
    }

    public class ViewRemovedEventArgs(ICadView view) : EventArgs
    {
        public ICadView View { get; } = view;
    }

    /// <summary>A perspective camera in world coordinates (z up).</summary>
    public class Camera
    {
        public dvec3 Position { get; set; }
        /// <summary>The direction the camera looks in.</summary>
        public dvec3 Direction { get; set; } = new(0, 1, 0);
        public dvec3 Up { get; set; } = new(0, 0, 1);
        /// <summary>Horizontal field of view in degrees; null leaves it to the renderer.</summary>
        public double? FieldOfView { get; set; }
        /// <summary>Whether vertical lines stay vertical; null leaves it to the renderer.</summary>
        public bool? TwoPointPerspective { get; set; }
    }

    /// <summary>A parallel-projection camera; Width and Height are the visible extent in world units.</summary>
    public class OrthogonalCamera : Camera
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public abstract class SunPosition
    {
    }

    /// <summary>A sun given by its direction.</summary>
    public class ExplicitSunPosition : SunPosition
    {
        public double Azimuth { get; set; }
        public double Altitude { get; set; }
    }

    /// <summary>A sun given by the place and the local time.</summary>
    public class PlaceAndTimeSunPosition : SunPosition
    {
        public GeoLocation GeoLocation { get; set; } = new();
        public DateTimeOffset LocalTime { get; set; }
    }
}
