/*
 * Holds processor details set once at initialization, and ToString renders them as a
 * CRLF-delimited text block. Invariant culture keeps the clock speed and core count free of local
 * number formatting.
 */
using System;

namespace Eltador.SystemInformation
{
    public struct CpuDesc
    {
        public string? Manufacturer { get; init; }

        public uint MaxClockSpeed { get; init; }

        public string? Name { get; init; }

        public uint NumberOfCores { get; init; }

        public override string ToString()
        {
            return FormattableString.Invariant($"-----------------------------------\r\nProcessor\r\n-----------------------------------\r\nName: {Name}\r\nMaxClockSpeed: {MaxClockSpeed} MHz\r\nNumberOfCores: {NumberOfCores}\r\nManufacturer: {Manufacturer}\r\n");
        }
    }
}
