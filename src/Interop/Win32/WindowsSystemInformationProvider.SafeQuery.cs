using System;
using System.Management;
using System.Runtime.Versioning;

namespace Eltador.Interop.Win32;

public sealed partial class WindowsSystemInformationProvider {
    /// <summary>
    /// A missing, null or unconvertible property gives null (logged as a warning) rather than an exception.
    /// </summary>
    private T? SafeQuery<T>(ManagementBaseObject queryObj, string property) where T : struct {
        try {
            return queryObj[property] is { } value ? (T)Convert.ChangeType(value, typeof(T)) : null;
        } catch (Exception ex) {
            _logger.LogException(ex, $"Exception querying '{property}'", LogLevel.Warning);
            return null;
        }
    }
}
