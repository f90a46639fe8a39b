/*
 * Carries operating system, memory and user details in public mutable fields. ToString renders
 * them as a CRLF-delimited block. Its heading depends on whether the current process runs on
 * macOS, not on the stored values.
 */
using System;

namespace Eltador.SystemInformation
{
    public struct MachineDesc
    {
        public string OsName;
        public string OsVersion;
        public ulong TotalVisibleMemorySizeMb;
        public string UserName;
        public string MachineName;

        public override string ToString()
        {
            return FormattableString.Invariant(
                $"-----------------------------------\r\n{(OperatingSystem.IsMacOS() ? "macOS instance" : "Win32_OperatingSystem instance")}\r\n-----------------------------------\r\nName: {OsName}\r\nVersion: {OsVersion}\r\nTotalVisibleMemorySize: {TotalVisibleMemorySizeMb} MB\r\nUserName: {UserName}\r\nMachineName: {MachineName}\r\n");
        }
    }
}
