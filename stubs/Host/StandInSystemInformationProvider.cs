// Stand-in for the OS system information on Linux: reports the operating system, processors and video controllers that the host or a test sets.
using Eltador.SystemInformation;

namespace Eltador.Stubs.Host;

public sealed class StandInSystemInformationProvider : ISystemInformationProvider
{
	public OperatingSystemInformation? OperatingSystem { get; set; }

	public List<ProcessorInformation> Processors { get; } = new();

	public List<VideoControllerInformation> VideoControllers { get; } = new();

	public OperatingSystemInformation? GetOperatingSystemInformation() => OperatingSystem;

	public IEnumerable<ProcessorInformation> GetProcessors() => Processors.ToArray();

	public IEnumerable<VideoControllerInformation> GetVideoControllers() => VideoControllers.ToArray();
}
