/*
 * Collects processor, video controller and operating system details through WMI queries on the
 * root\CIMV2 namespace. Each query runs in its own try block: a failure is logged as an error and
 * yields an empty list or null, and entries built before it are kept. Property reads go through
 * SafeQuery, so one bad property is logged as a warning instead of aborting the entry. Video
 * adapter memory comes first from the registry lookup, matched by the WMI description, and only
 * otherwise from WMI's AdapterRAM.
 */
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
        // The registry is scanned once, here in the constructor, before any query runs.
        _windowsRegistryInformationProvider = new(registryProvider);
    }

    public IEnumerable<ProcessorInformation> GetProcessors() {
        var infoList = new List<ProcessorInformation>();
        try {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor");
            using var results = searcher.Get();
            // One entry is built per Win32_Processor instance, so a machine with several processor
            // packages gives several entries.
            foreach (ManagementBaseObject queryObj in results) {
                var processorInformation = new ProcessorInformation {
                    Name = SafeQuery(queryObj, "Name"),
                    Manufacturer = SafeQuery(queryObj, "Manufacturer"),
                    MaxClockSpeed = SafeQuery<uint>(queryObj, "MaxClockSpeed"),
                    NumberOfCores = SafeQuery<uint>(queryObj, "NumberOfCores"),
                };
                infoList.Add(processorInformation);
            }
        } catch (Exception ex) {
            _logger.LogException(ex, "An error occurred while querying for WMI data", LogLevel.Error);
        }

        // A failing query still returns the entries added before the exception.
        return infoList;
    }

    public IEnumerable<VideoControllerInformation> GetVideoControllers() {
        var infoList = new List<VideoControllerInformation>();
        try {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_VideoController");
            using var results = searcher.Get();
            foreach (ManagementBaseObject queryObj in results) {
                var description = SafeQuery(queryObj, "Description");
                // A registry size for this description wins. Otherwise the AdapterRAM value read
                // as uint is used, and null if that read gives no value.
                ulong? adapterRam =
                    _windowsRegistryInformationProvider.TryGetAdapterRam(description, out ulong adapterRamRegistry)
                        ? adapterRamRegistry
                        : SafeQuery<uint>(queryObj, "AdapterRAM") is { } adapterRamUint
                            ? adapterRamUint : null;

                var videoControllerInformation = new VideoControllerInformation {
                    AdapterCompatibility = SafeQuery(queryObj, "AdapterCompatibility"),
                    Description = description,
                    VideoProcessor = SafeQuery(queryObj, "VideoProcessor"),
                    DriverDate = SafeQuery(queryObj, "DriverDate"),
                    DriverVersion = SafeQuery(queryObj, "DriverVersion"),
                    AdapterRam = adapterRam
                };
                infoList.Add(videoControllerInformation);
            }
        } catch (Exception ex) {
            _logger.LogException(ex, "An error occurred while querying for WMI data", LogLevel.Error);
        }

        return infoList;
    }

    public OperatingSystemInformation GetOperatingSystemInformation() {
        try {
            using var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_OperatingSystem");
            using var results = searcher.Get();
            // Only the first operating system instance is used, and an empty result gives null.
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

    private string SafeQuery(ManagementBaseObject queryObj, string property) {
        try {
            // A missing property or a null value throws here. The catch then logs a warning and
            // returns the text "null".
            return queryObj[property].ToString() ?? "null";
        } catch (Exception ex) {
            _logger.LogException(ex, $"Exception querying '{property}'", LogLevel.Warning);
            return "null";
        }
    }
}
