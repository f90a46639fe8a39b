namespace Eltador.Execution;

/// <summary>
/// A started process.
/// </summary>
public interface IProcessHandle
{
    bool EnableRaisingEvents { get; set; }
    IntPtr MainWindowHandle { get; }
    event EventHandler Exited;
    void Close();
}
