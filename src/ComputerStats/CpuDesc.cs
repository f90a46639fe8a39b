/*
 * Immutable record of processor facts, rendered by ToString as a titled text block.
 */
namespace Eltador.ComputerStats;

public sealed class CpuDesc
{
    public string Manufacturer { get; init; }
    public uint MaxClockSpeed { get; init; }
    public string Name { get; init; }
    public uint NumberOfCores { get; init; }

    public override string ToString()
    {
        // Lines end in CRLF, and the clock speed is printed with an MHz suffix.
        return
            $"-----------------------------------\r\n" +
            $"Processor\r\n" +
            $"-----------------------------------\r\n" +
            $"Name: {Name}\r\n" +
            $"MaxClockSpeed: {MaxClockSpeed} MHz\r\n" +
            $"NumberOfCores: {NumberOfCores}\r\n" +
            $"Manufacturer: {Manufacturer}\r\n";
    }
}
