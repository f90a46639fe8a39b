using System.IO;

namespace Eltador.FileSystem;

public static class TempPath
{
    /// <summary>
    /// The module's folder in the system's temporary folder, created on demand.
    /// </summary>
    public static string GetTempPath() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Eltador")).FullName;
}
