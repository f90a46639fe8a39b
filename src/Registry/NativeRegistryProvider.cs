/*
 * Wraps Microsoft.Win32 registry keys behind IRegistryKey. The local machine root and each opened
 * subkey become a wrapper whose Dispose disposes the underlying key.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Eltador.Registry;

/// <summary>
/// Reads the registry through Microsoft.Win32.Registry.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class NativeRegistryProvider : IRegistryProvider
{
	public IRegistryKey GetLocalMachine() => new NativeRegistryKey(Microsoft.Win32.Registry.LocalMachine);

	private sealed class NativeRegistryKey(RegistryKey key) : IRegistryKey
	{
		public bool TryOpenSubKey(string name, out IRegistryKey subKey)
		{
			var opened = key.OpenSubKey(name);
			// For a missing subkey the out value is null despite its non-nullable type, so callers
			// must check the return value first.
			subKey = opened == null ? null! : new NativeRegistryKey(opened);
			return opened != null;
		}

		public string[] GetSubKeyNames() => key.GetSubKeyNames();

		public string[] GetValueNames() => key.GetValueNames();

		public object? GetValue(string name) => key.GetValue(name);

		public void Dispose() => key.Dispose();
	}
}
