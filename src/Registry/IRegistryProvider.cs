namespace Eltador.Registry;

/// <summary>
/// Opens the roots of the Windows registry.
/// </summary>
public interface IRegistryProvider
{
	IRegistryKey GetLocalMachine();
}

/// <summary>
/// A registry key opened for reading.
/// </summary>
public interface IRegistryKey : IDisposable
{
	bool TryOpenSubKey(string name, out IRegistryKey subKey);

	string[] GetSubKeyNames();

	string[] GetValueNames();

	object? GetValue(string name);
}
