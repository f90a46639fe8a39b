// Stand-in for the CAD host API (Eltador.Cad): host kind, environment, geographic location and export progress.
namespace Eltador.Cad
{
    public enum HostCad
    {
        Archicad,
        Revit,
        Rhino,
        SketchUp,
        Vectorworks,
        UnrealEngine,
        UnityEngine
    }

    public interface ICadEnvironment
    {
        HostCad HostCad { get; }
    }

    /// <summary>A place on earth; Latitude and Longitude in radians.</summary>
    public class GeoLocation
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double NorthAngle { get; set; }
    }

    /// <summary>Receives the progress of an export that the host runs.</summary>
    public interface IExportProgress : IAsyncDisposable
    {
        Task ReportProgressAsync(ProgressInfo progress);
    }

    /// <summary>One progress report; Progress runs from 0 to 100.</summary>
    public record ProgressInfo(int Progress, string Description);
}
