using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using Eltador.Registry;
using Eltador.SystemInformation;

namespace Eltador.Interop.Win32;

[SupportedOSPlatform("windows")]
public sealed partial class WindowsSystemInformationProvider : ISystemInformationProvider {
    private readonly ILogger _logger;
    private readonly WindowsRegistryInformationProvider _windowsRegistryInformationProvider;

    public WindowsSystemInformationProvider(ILogger logger, IRegistryProvider registryProvider) {
        _logger = logger;
        _windowsRegistryInformationProvider = new(registryProvider);
    }

    /// <summary>
    /// Returns an empty or partial list if WMI fails; the error is logged and never thrown.
    /// </summary>
    public IEnumerable<ProcessorInformation> GetProcessors() {
        var infoList = new List<ProcessorInformation>();
        try {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor");
            using var results = searcher.Get();
            foreach (ManagementBaseObject onMo in results) {
                var oi = new ProcessorInformation {
                    Name = SafeQuery(onMo, "Name"),
                    Manufacturer = SafeQuery(onMo, "Manufacturer"),
                    MaxClockSpeed = SafeQuery<uint>(onMo, "MaxClockSpeed"),
                    NumberOfCores = SafeQuery<uint>(onMo, "NumberOfCores"),
                };
                infoList.Add(oi);
            }
        } catch (Exception ex) {
            _logger.LogException(ex, "An error occurred while querying for WMI data", LogLevel.Error);
        }

        return infoList;
    }

    public IEnumerable<VideoControllerInformation> GetVideoControllers() {
        var infoList = new List<VideoControllerInformation>();
        try {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_VideoController");
            using var results = searcher.Get();
            foreach (ManagementBaseObject onMo in results) {
                var description = SafeQuery(onMo, "Description");
                // The registry size is preferred because the WMI AdapterRAM property is a uint and
                // cannot hold 4 GiB or more. It falls back to WMI only when the description is not
                // in the registry map.
                ulong? adapterRam =
                    _windowsRegistryInformationProvider.TryGetAdapterRam(description, out ulong adapterRamRegistry)
                        ? adapterRamRegistry
                        : SafeQuery<uint>(onMo, "AdapterRAM") is { } adapterRamUint
                            ? adapterRamUint : null;

                var vi = new VideoControllerInformation {
                    AdapterCompatibility = SafeQuery(onMo, "AdapterCompatibility"),
                    Description = description,
                    VideoProcessor = SafeQuery(onMo, "VideoProcessor"),
                    DriverDate = SafeQuery(onMo, "DriverDate"),
                    DriverVersion = SafeQuery(onMo, "DriverVersion"),
                    AdapterRam = adapterRam
                };
                infoList.Add(vi);
            }
        } catch (Exception ex) {
            _logger.LogException(ex, "An error occurred while querying for WMI data", LogLevel.Error);
        }

        return infoList;
    }

    /// <summary>
    /// Returns null when WMI throws or returns no rows; only the first row is used.
    /// </summary>
    public OperatingSystemInformation GetOperatingSystemInformation() {
        try {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            return results
                .Cast<ManagementBaseObject>()
                .Select(queryObj => new OperatingSystemInformation {
                    Name = SafeQuery(queryObj, "Name"),
                    TotalVisibleMemorySizeKb = SafeQuery<ulong>(queryObj, "TotalVisibleMemorySize"),
                    Version = SafeQuery(queryObj, "Version")
                })
                .FirstOrDefault();
        } catch (Exception ex) {
            _logger.LogException(ex, "An error occurred while querying for WMI data", LogLevel.Error);
            return null;
        }
    }

    /// <summary>
    /// A missing or null property gives the string "null" (logged as a warning) rather than an
    /// exception, so one bad field does not drop the whole object.
    /// </summary>
    private string SafeQuery(ManagementBaseObject queryObj, string property) {
        try {
            return queryObj[property].ToString() ?? "null";
        } catch (Exception ex) {
            _logger.LogException(ex, $"Exception querying '{property}'", LogLevel.Warning);
            return "null";
        }
    }
}
