namespace Eltador.Helper;

/// <summary>
/// Picks names that do not clash with names already taken.
/// </summary>
public static class NameHelper
{
	/// <summary>
	/// The name itself while it is free, else the name, the separator and the lowest free index
	/// from 1 on, for example "Preset 2". The set's comparer decides what counts as a clash.
	/// </summary>
	public static string GetNextValidIndexName(HashSet<string> existingNames, string name, string separator)
	{
		var candidate = name;
		for (var index = 1; existingNames.Contains(candidate); index++)
		{
			candidate = name + separator + index;
		}

		return candidate;
	}
}
