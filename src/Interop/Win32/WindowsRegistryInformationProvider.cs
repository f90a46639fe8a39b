/*
 * Reads graphics adapter memory sizes from the Windows registry once, at construction, and answers
 * lookups by adapter description. The display class key is scanned subkey by subkey. Each adapter
 * that has both a driver description and a memory size value adds a description-to-bytes entry.
 * Access errors leave the map partial or empty rather than failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Security;
using Eltador.Registry;

namespace Eltador.Interop.Win32;

[SupportedOSPlatform("windows")]
internal sealed class WindowsRegistryInformationProvider {
    private readonly Dictionary<string, ulong> _adapterRamRegistryInformation;

    public WindowsRegistryInformationProvider(IRegistryProvider registryProvider) {
        // The registry is read only here, so later registry changes are not seen by
        // TryGetAdapterRam.
        _adapterRamRegistryInformation = GetVideoProcessorsAdapterRamRegistryInformation(registryProvider);
    }

    /// <summary>
    /// Matching is exact and case-sensitive on the description, because the dictionary uses the
    /// default string comparer.
    /// </summary>
    public bool TryGetAdapterRam(string adapterDescription, out ulong adapterRamInBytes) {
        return _adapterRamRegistryInformation.TryGetValue(adapterDescription, out adapterRamInBytes);
    }

    private static Dictionary<string, ulong> GetVideoProcessorsAdapterRamRegistryInformation(IRegistryProvider registryProvider) {
        Dictionary<string, ulong> result = new();

        try {
            // A missing display class key gives an empty map.
            if (!registryProvider.GetLocalMachine().TryOpenSubKey(DisplayClassKeyName, out IRegistryKey displayClassKey)) {
                return result;
            }

            using (displayClassKey) {
                foreach (string subKeyName in displayClassKey.GetSubKeyNames()) {
                    // These two subkeys are skipped so they are not opened as adapters.
                    if (subKeyName is "Configuration" or "Properties") {
                        continue;
                    }
                    if (TryGetAdapterRamInfo(subKeyName, displayClassKey, out AdapterRamInfo info)) {
                        // This uses indexer assignment, so when two adapters share a description,
                        // the later one's size is kept.
                        result[info.AdapterDescription] = info.AdapterRam;
                    }
                }
            }
            return result;
        } catch (SecurityException) {
            return result;
        }
    }

    private static bool TryGetAdapterRamInfo(string adapterRegistryKeyName, IRegistryKey displayClassKey, out AdapterRamInfo info) {
        // Placeholder so the out parameter is set on every false return.
        info = new AdapterRamInfo("", 0);

        try {
            if (!displayClassKey.TryOpenSubKey(adapterRegistryKeyName, out IRegistryKey adapterKey)) {
                return false;
            }

            using (adapterKey) {
                var valueNames = adapterKey.GetValueNames();

                // Adapters missing either value are skipped.
                if (!valueNames.Contains(AdapterDescriptionValueName) || !valueNames.Contains(MemorySizeQWordValueName)) {
                    return false;
                }

                info.AdapterDescription = Convert.ToString(adapterKey.GetValue(AdapterDescriptionValueName));
                // A value that cannot convert throws, and the catch below turns that into false.
                info.AdapterRam = Convert.ToUInt64(adapterKey.GetValue(MemorySizeQWordValueName));
                return true;
            }
        } catch {
            // Any error opening or reading one adapter skips only that adapter.
            return false;
        }
    }

    private const string DisplayClassKeyName = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
    private const string AdapterDescriptionValueName = "DriverDesc";
    private const string MemorySizeQWordValueName = "HardwareInformation.qwMemorySize";

    private class AdapterRamInfo {
        public string AdapterDescription { get; set; }
        public ulong AdapterRam { get; set; }

        public AdapterRamInfo(string description, ulong ram) {
            AdapterDescription = description;
            AdapterRam = ram;
        }
    }
}
