using Eltador.ComputerStats;

namespace Eltador.License;

/// <summary>
/// The system report: one entry per processor and per video adapter, the machine, and the driver check.
/// </summary>
public interface ISystemInfoProvider
{
	List<CpuDesc> GetCpuInfo();

	MachineDesc GetMachineInfo();

	List<VideoProcessorDesc> GetVideoProcessorInfo();

	GraphicsDriverVersionAnalysis MakeGraphicsDriverVersionAnalysis();
}
