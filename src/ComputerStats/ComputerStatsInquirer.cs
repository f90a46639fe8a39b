/*
 * Gathers hardware and OS details for the machine the process runs on by mapping records from the
 * injected system information provider into description objects. The GPU and CPU queries go back
 * to the provider on every call and return a new list, turning missing numeric values into zero.
 * Machine info combines the environment's user and machine names with OS data, which may be
 * absent. The graphics driver analysis is built from a fresh GPU query each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.License;
using Eltador.SystemInformation;

namespace Eltador.ComputerStats;

public sealed class ComputerStatsInquirer : ISystemInfoProvider
{
    private readonly ISystemInformationProvider _systemInformationProvider;

    /// <summary>
    /// The name of this computer.
    /// </summary>
    public string MachineName => Environment.MachineName;

    /// <summary>
    /// The name of the current user.
    /// </summary>
    public string UserName => Environment.UserName;

    /// <summary>
    /// Initializes a new instance of <see cref="ComputerStatsInquirer"/>.
    /// </summary>
    public ComputerStatsInquirer(ISystemInformationProvider systemInformationProvider)
    {
        _systemInformationProvider = systemInformationProvider;
    }

    /// <summary>
    /// Gets information about the GPU.
    /// </summary>
    /// <returns>A list of <see cref="VideoProcessorDesc"/>.</returns>
    public List<VideoProcessorDesc> GetVideoProcessorInfo()
    {
        // One VideoProcessorDesc per controller the provider reports, in the provider's order; a
        // missing adapter RAM value becomes 0 rather than failing.
        return _systemInformationProvider.GetVideoControllers()
            .Select(gpuInformation => new VideoProcessorDesc
            {
                AdapterCompatibility = gpuInformation.AdapterCompatibility,
                Description = gpuInformation.Description,
                VideoProcessor = gpuInformation.VideoProcessor,
                DriverDate = gpuInformation.DriverDate,
                DriverVersion = gpuInformation.DriverVersion,
                AdapterRam = gpuInformation.AdapterRam.GetValueOrDefault()
            })
            .ToList();
    }

    /// <summary>
    /// Gets information about the CPU.
    /// </summary>
    /// <returns>A list of <see cref="CpuDesc"/>.</returns>
    public List<CpuDesc> GetCpuInfo()
    {
        // A missing clock speed or core count becomes 0, so a caller cannot tell an unknown value
        // from a real zero.
        return _systemInformationProvider.GetProcessors()
            .Select(cpuInformation => new CpuDesc
            {
                Name = cpuInformation.Name,
                Manufacturer = cpuInformation.Manufacturer,
                MaxClockSpeed = cpuInformation.MaxClockSpeed.GetValueOrDefault(),
                NumberOfCores = cpuInformation.NumberOfCores.GetValueOrDefault()
            })
            .ToList();
    }

    /// <inheritdoc />
    public MachineDesc GetMachineInfo()
    {
        var machineInfo = new MachineDesc
        {
            UserName = UserName,
            MachineName = MachineName
        };

        // When the provider returns null, the result keeps only the user and machine names, and
        // the OS fields stay at their defaults.
        var osInformation = _systemInformationProvider.GetOperatingSystemInformation();
        if (osInformation != null)
        {
            machineInfo.OsVersion = osInformation.Version;
            // Null memory counts as 0, and the KB value is divided by 1024: 16,777,216 KB gives
            // 16,384 MB.
            machineInfo.TotalVisibleMemorySizeMb = (osInformation.TotalVisibleMemorySizeKb ?? 0) / 1024;

            if (OperatingSystem.IsWindows())
            {
                var osName = osInformation.Name;
                // On Windows only the part before the first '|' is kept, so "A|B" gives "A" and a
                // name with no '|' is kept whole.
                machineInfo.OsName = osName.Split('|').First();
            }
            else
            {
                machineInfo.OsName = osInformation.Name;
            }
        }

        return machineInfo;
    }

    /// <inheritdoc />
    public GraphicsDriverVersionAnalysis MakeGraphicsDriverVersionAnalysis()
    {
        return new GraphicsDriverVersionAnalysis(GetVideoProcessorInfo());
    }
}
