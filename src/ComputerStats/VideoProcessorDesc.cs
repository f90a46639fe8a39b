/*
 * Immutable record of one video controller's details; the analysis class reads its vendor fields
 * and driver date. ToString renders the details as a titled text block.
 */
namespace Eltador.ComputerStats;

public sealed class VideoProcessorDesc
{
    public string AdapterCompatibility { get; init; }
    public ulong AdapterRam { get; init; }
    public string Description { get; init; }
    /// <summary>
    /// A raw string; the analysis reads its first eight characters as a yyyyMMdd date.
    /// </summary>
    public string DriverDate { get; init; }
    public string DriverVersion { get; init; }
    public string VideoProcessor { get; init; }

    public override string ToString()
    {
        // The RAM figure is divided by 1,048,576 with integer division, so 1,610,612,736 prints as
        // 1536 MB and anything under 1 MB prints as 0.
        return $"-----------------------------------\r\n" +
               $"VideoController\r\n" +
               $"-----------------------------------\r\n" +
               $"AdapterCompatibility: {AdapterCompatibility}\r\n" +
               $"Description: {Description}\r\n" +
               $"VideoProcessor: {VideoProcessor}\r\n" +
               $"AdapterRAM: {AdapterRam / 1_048_576} MB\r\n" +
               $"DriverDate: {DriverDate}\r\n" +
               $"DriverVersion: {DriverVersion}\r\n";
    }
}
