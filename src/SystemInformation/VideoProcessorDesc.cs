/*
 * Describes one video adapter through init-only properties, and formats them as a multi-line text
 * block with CRLF line endings.
 */
namespace Eltador.SystemInformation
{
    public sealed class VideoProcessorDesc
    {
        public string AdapterCompatibility { get; init; }

        public ulong AdapterRam { get; init; }

        public string Description { get; init; }

        public string DriverDate { get; init; }

        public string DriverVersion { get; init; }

        public string VideoProcessor { get; init; }

        /// <summary>
        /// Integer division truncates, so 1610612736 bytes show as 1536 MB, and anything under
        /// 1048576 bytes shows as 0 MB.
        /// </summary>
        public override string ToString()
        {
            // Divide AdapterRam by 1,048,576 (i.e. convert from Bytes to Megabytes).
            return $"-----------------------------------\r\nVideoController\r\n-----------------------------------\r\n" +
                $"AdapterCompatibility: {AdapterCompatibility}\r\n" +
                $"Description: {Description}\r\n" +
                $"VideoProcessor: {VideoProcessor}\r\n" +
                $"AdapterRAM: {AdapterRam / 1048576} MB\r\n" +
                $"DriverDate: {DriverDate}\r\n" +
                $"DriverVersion: {DriverVersion}\r\n";
        }
    }
}
