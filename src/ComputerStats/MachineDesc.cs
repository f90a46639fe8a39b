/*
 * Mutable record of operating system, memory and user facts, rendered by ToString as a text block.
 * The heading depends on whether the process runs on macOS, not on the stored values.
 */
namespace Eltador.ComputerStats;

public sealed class MachineDesc
{
    public string OsName;
    public string OsVersion;
    public ulong TotalVisibleMemorySizeMb;

    public string UserName;
    public string MachineName;

    public override string ToString()
    {
        return $"-----------------------------------\r\n" +
               $"{(OperatingSystem.IsMacOS() ? "macOS instance" : "Win32_OperatingSystem instance")}\r\n" +
               $"-----------------------------------\r\n" +
               $"Name: {OsName}\r\n" +
               $"Version: {OsVersion}\r\n" +
               $"TotalVisibleMemorySize: {TotalVisibleMemorySizeMb} MB\r\n" +
               $"UserName: {UserName}\r\n" +
               $"MachineName: {MachineName}\r\n";
    }
}
