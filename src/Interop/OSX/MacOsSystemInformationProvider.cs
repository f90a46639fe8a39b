/*
 * Reports macOS system details from sysctl values and Metal devices. Values that sysctl cannot
 * supply fall back to defaults or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using Eltador.MacInterop;
using Eltador.SystemInformation;

namespace Eltador.Interop.OSX;

[SupportedOSPlatform("macos")]
public sealed class MacOsSystemInformationProvider : ISystemInformationProvider {
    public OperatingSystemInformation GetOperatingSystemInformation() {
        // Memory comes from sysctl in bytes and is divided by 1024 to give kilobytes. An
        // unavailable value gives 0.
        return new OperatingSystemInformation {
            Name = "macOS",
            TotalVisibleMemorySizeKb = Sysctl.MemSize.GetValueOrDefault() / 1024,
            Version = Sysctl.OsProductVersion,
        };
    }

    public IEnumerable<ProcessorInformation> GetProcessors() {
        // Exactly one processor entry is yielded. Clock speed prefers the maximum frequency, then
        // the current one, and divides by 1,000,000 and rounds: 3_200_000_000 gives 3200. With
        // neither value available, it is 0.
        yield return new ProcessorInformation {
            Manufacturer = Sysctl.CpuVendor ?? "Apple",
            Name = Sysctl.CpuBrandString,
            NumberOfCores = Sysctl.CpuCoreCount is { } count ? (uint?)count : null,
            MaxClockSpeed = (uint?)Math.Round((double)(Sysctl.MaxCpuFrequency ?? Sysctl.CpuFrequency ?? 0) / 1_000_000),
        };
    }

    public IEnumerable<VideoControllerInformation> GetVideoControllers() {
        // One entry per Metal device, using the recommended working-set size as its adapter RAM.
        return Metal.GetAllDevices().Select(device => new VideoControllerInformation {
            Description = device.Name,
            AdapterRam = device.RecommendedMaxWorkingSetSize,
        });
    }
}
