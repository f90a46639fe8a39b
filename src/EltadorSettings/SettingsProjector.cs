namespace Eltador.EltadorSettings;

/// <summary>
/// Cuts a settings data down to a scope of setting types.
/// </summary>
public static class SettingsProjector
{
	/// <summary>
	/// Copies each setting of the scope that the source holds, and a default for each one it does
	/// not hold.
	/// </summary>
	public static SettingsProjection CreateProjection(SettingsData source, ISet<Type> scope)
	{
		var owned = new List<ISingleValueObject>();
		var data = new SettingsData();
		foreach (var type in scope)
		{
			if (source.TryGet(type, out var value))
			{
				value = SettingsData.Copy(value);
				owned.Add(value);
				data.Set(value);
			}
			else
			{
				data.Set(SettingsData.CreateDefault(type));
			}
		}

		return new SettingsProjection(owned, data);
	}
}

/// <summary>
/// The settings of one scope: <see cref="OwnedValues"/> are those the source held, <see cref="SettingsData"/>
/// holds every setting of the scope.
/// </summary>
public class SettingsProjection(IReadOnlyCollection<ISingleValueObject> ownedValues, SettingsData settingsData)
{
	public IReadOnlyCollection<ISingleValueObject> OwnedValues { get; } = ownedValues;

	public SettingsData SettingsData { get; } = settingsData;
}
