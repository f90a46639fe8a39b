using Eltador.RendererApi;

namespace Eltador.EltadorSettings;

/// <summary>
/// Sends each change of the current settings to the renderer while it runs, and every setting when
/// it starts. Setting notifications queued through <see cref="QueueTriggers"/> run once the settings
/// are applied.
/// </summary>
public class RendererSettingsHandler : ISettingsOwner
{
	private readonly IRendererSettingsUpdater _rendererSettingsUpdater;
	private readonly Queue<Action> _triggers = new();
	private bool _isApplying;

	public RendererSettingsHandler(IEltadorInstance eltadorInstance, ISettingsDataProvider settingsDataProvider, IRendererSettingsUpdater rendererSettingsUpdater)
	{
		_rendererSettingsUpdater = rendererSettingsUpdater;
		settingsDataProvider.SettingsDataChanged += (_, e) => Apply(e.ChangedSettings.ToHashSet());
		eltadorInstance.EltadorStarted += (_, _) => Apply(SettingsData.SettingTypes.Values.ToHashSet());
	}

	/// <summary>
	/// Runs the action after the settings being applied are sent, or at once when none are.
	/// </summary>
	public void QueueTriggers(Action action)
	{
		_triggers.Enqueue(action);
		if (!_isApplying)
		{
			RunTriggers();
		}
	}

	private void Apply(ISet<Type> settings)
	{
		_isApplying = true;
		try
		{
			_rendererSettingsUpdater.ApplySettings(settings);
		}
		finally
		{
			_isApplying = false;
		}

		RunTriggers();
	}

	private void RunTriggers()
	{
		while (_triggers.TryDequeue(out var trigger))
		{
			trigger();
		}
	}
}
