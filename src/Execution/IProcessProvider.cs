/*
 * Starts processes behind an interface, handing back an IProcessHandle.
 */
using System.Diagnostics;

namespace Eltador.Execution;

public interface IProcessProvider
{
    IProcessHandle Start(ProcessStartInfo startInfo);
}
