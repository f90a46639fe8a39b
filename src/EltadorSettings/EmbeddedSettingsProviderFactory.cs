using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;

namespace Eltador.EltadorSettings;

/// <summary>
/// Gives each document one provider of the visual presets stored in it.
/// </summary>
public class EmbeddedSettingsProviderFactory : EmbeddedDataProviderFactoryBase<SettingsData>, IEmbeddedSettingsProviderFactory
{
	private readonly EmbeddedSettingSerializer _serializer;

	public EmbeddedSettingsProviderFactory(ICadEmbeddedDataObjects embeddedDataObjects, EmbeddedSettingSerializer serializer, ILogger logger)
		: base(embeddedDataObjects, logger)
	{
		_serializer = serializer;
	}

	public IEmbeddedSettingsProvider CreateForDocument(ICadDocument document) => (IEmbeddedSettingsProvider)GetOrCreateProvider(document);

	protected override EmbeddedDataProviderBase<SettingsData> CreateProvider(ICadDocument document) =>
		new EmbeddedSettingsProvider(document, _serializer, Logger, EmbeddedDataObjects);

	/// <summary>
	/// The presets are the document's objects of the empty scope; the active preset id is one
	/// object of its own scope, so it is no preset.
	/// </summary>
	private sealed class EmbeddedSettingsProvider(ICadDocument document, EmbeddedSettingSerializer serializer, ILogger logger, ICadEmbeddedDataObjects strategy)
		: EmbeddedDataProviderBase<SettingsData>(document, serializer, logger, strategy), IEmbeddedSettingsProvider
	{
		private static readonly DataObjectIdentifier ActivePresetIdentifier = new(Guid.Empty, "ActivePreset");

		public Guid ActivePresetId => Guid.TryParse(Strategy.GetStoredData(Document, ActivePresetIdentifier)?.Data, out var id) ? id : Guid.Empty;

		public Task SetActivePresetIdAsync(Guid value) => Strategy.ExecuteOperationsAsync(Document,
			new SetEmbeddedDataOperation { DataObject = new DataObject(ActivePresetIdentifier, value.ToString()) });

		public bool TryGetSettingsData(Guid guid, out SettingsData settingsData)
		{
			var found = TryGetPayload(guid, out var payload);
			settingsData = payload?.Payload!;
			return found;
		}

		public string PresetName(Guid id) => AllMetadata.FirstOrDefault(m => m.Id == id)?.Name!;
	}
}
