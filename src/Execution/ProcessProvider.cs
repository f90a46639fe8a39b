/*
 * Starts a process and wraps it in an IProcessHandle whose members pass straight through to that
 * process, except Close, which kills it.
 */
using System.Diagnostics;

namespace Eltador.Execution;

/// <summary>
/// Starts processes with System.Diagnostics.Process.
/// </summary>
public sealed class ProcessProvider : IProcessProvider
{
    /// <summary>
    /// Process.Start can return null when no new process was started; that case becomes an
    /// InvalidOperationException naming the file.
    /// </summary>
    public IProcessHandle Start(ProcessStartInfo startInfo) => new ProcessHandle(Process.Start(startInfo) ?? throw new InvalidOperationException($"{startInfo.FileName} was not started."));

    private sealed class ProcessHandle(Process process) : IProcessHandle
    {
        public bool EnableRaisingEvents
        {
            get => process.EnableRaisingEvents;
            set => process.EnableRaisingEvents = value;
        }

        public IntPtr MainWindowHandle => process.MainWindowHandle;

        /// <summary>
        /// The process raises Exited only while EnableRaisingEvents is true.
        /// </summary>
        public event EventHandler Exited
        {
            add => process.Exited += value;
            remove => process.Exited -= value;
        }

        /// <summary>Ends the program, which raises Exited; Process.Close would only free the handle.</summary>
        public void Close() => process.Kill();
    }
}
