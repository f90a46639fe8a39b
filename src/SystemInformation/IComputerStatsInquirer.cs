/*
 * Collects CPU, machine and video processor descriptions and analyzes the graphics driver version.
 */
namespace Eltador.SystemInformation;

public enum AdapterType
{
	Unknown = 0,
	Nvidia = 1,
	Amd = 2,
	Apple = 3,
}

public interface IComputerStatsInquirer
{
	List<CpuDesc> GetCpuInfo();

	MachineDesc GetMachineInfo();

	List<VideoProcessorDesc> GetVideoProcessorInfo();

	GraphicsDriverVersionAnalysis MakeGraphicsDriverVersionAnalysis();
}
