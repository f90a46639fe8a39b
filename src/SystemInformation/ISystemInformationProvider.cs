namespace Eltador.SystemInformation;

/// <summary>
/// Reads the operating system, processors and video controllers from the OS.
/// </summary>
public interface ISystemInformationProvider
{
	/// <summary>
	/// Null when the OS could not be queried.
	/// </summary>
	OperatingSystemInformation? GetOperatingSystemInformation();

	IEnumerable<ProcessorInformation> GetProcessors();

	IEnumerable<VideoControllerInformation> GetVideoControllers();
}

public sealed class OperatingSystemInformation
{
	public string? Name { get; init; }
	public string? Version { get; init; }
	public ulong? TotalVisibleMemorySizeKb { get; init; }
}

public sealed class ProcessorInformation
{
	public string? Name { get; init; }
	public string? Manufacturer { get; init; }
	public uint? MaxClockSpeed { get; init; }
	public uint? NumberOfCores { get; init; }
}

/// <summary>
/// The macOS provider fills only Description and AdapterRam.
/// </summary>
public sealed class VideoControllerInformation
{
	public string? AdapterCompatibility { get; init; }
	public string? Description { get; init; }
	public string? VideoProcessor { get; init; }
	public string? DriverDate { get; init; }
	public string? DriverVersion { get; init; }
	public ulong? AdapterRam { get; init; }
}
