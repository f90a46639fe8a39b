using Eltador.Cad.Documents;

namespace Eltador.EltadorSettings;

/// <summary>
/// Id and name of a visual preset; equal when both are equal.
/// </summary>
public record struct PresetReference(Guid Id, string Name);

/// <summary>
/// Tells which preset was saved.
/// </summary>
public class PresetSavedEventArgs(PresetReference preset) : EventArgs
{
	public PresetReference Preset { get; } = preset;
}

/// <summary>
/// Writing a preset into a document failed.
/// </summary>
public class PresetWriteException(PresetReference preset, ICadDocument? document, Exception innerException)
	: Exception($"The preset '{preset.Name}' could not be written.", innerException)
{
	public PresetReference Preset { get; } = preset;

	public ICadDocument? Document { get; } = document;
}
