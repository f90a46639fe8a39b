using Eltador.Helper;
using Eltador.Renderer;

namespace Eltador.EltadorSettings;

/// <summary>
/// Keeps the presets stored in the active renderer document in step with the user's current visual
/// settings.
/// </summary>
public class VisualSettingsManager : ObservableObject
{
    private readonly ISettingsDataProvider _userSettingsProvider;
    private readonly SettingsImporterExporter _settingsImporterExporter;
    private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
    private readonly IEmbeddedSettingsProviderFactory _settingsProviderFactory;
    private readonly SettingsData _defaultVisualSettings;
    private readonly ILogger _logger;

    /// <summary>
    /// Number of update calls for visual settings (due to new preset creation or presets are saved) in flight. Can be used like a flag
    /// to check for this state and blocks updating the visual settings from the document.
    /// </summary>
    private int _embeddedSettingsUpdateCount;

    private IEmbeddedSettingsProvider _embeddedSettingsProvider;
    private bool _hasUnsavedChanges;
    private PresetReference _activePreset;

    public bool HasUnsavedChanges
    {
        get => _hasUnsavedChanges;
        private set => SetProperty(ref _hasUnsavedChanges, value, nameof(HasUnsavedChanges));
    }

    public PresetReference ActivePreset
    {
        get => _activePreset;
        private set => SetProperty(ref _activePreset, value, nameof(ActivePreset));
    }

    public IReadOnlyCollection<PresetReference> AllPresets
    {
        get
        {
            // No accessible document means no presets at all, not even the active one.
            if (_embeddedSettingsProvider == null)
            {
                return new List<PresetReference>();
            }
            
            var result = _embeddedSettingsProvider.AllMetadata.Select(m => new PresetReference(m.Id, m.Name)).ToList();
            
            // The active preset may be generated but not yet written to the document, so it is
            // added to the list by hand.
            if (!result.Contains(ActivePreset))
            {
                result.Add(ActivePreset); //the active preset may not exist yet
            }

            return result.OrderBy(pr => pr.Name).ToList();
        }
    }

    public VisualSettingsManager(ISettingsDataProvider userSettingsProvider, SettingsImporterExporter settingsImporterExporter,
        IRendererActiveDocumentObserver rendererActiveDocumentObserver, IEmbeddedSettingsProviderFactory settingsProviderFactory,
        ILogger logger)
    {
        _userSettingsProvider = userSettingsProvider;
        _settingsImporterExporter = settingsImporterExporter;
        _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
        _settingsProviderFactory = settingsProviderFactory;
        _logger = logger;
        // Any property change on the document observer rebuilds the provider and reloads settings,
        // not only a change of source.
        _rendererActiveDocumentObserver.PropertyChanged += (_, _) => UpdatePresets();

        _defaultVisualSettings = new SettingsData();

        userSettingsProvider.SettingsDataChanged += OnSettingsDataChanged;
        
        UpdatePresets();
    }

    private void OnSettingsDataChanged(object sender, SettingsChangedEventArgs e)
    {
        switch (e.ChangeType)
        {
            case SettingsChangeType.User:
                // Only user edits to visual settings mark the preset dirty; edits to other groups
                // are ignored.
                if (e.ChangedSettings.Any(SettingsGroups.Visual.Contains))
                {
                    HasUnsavedChanges = true;
                }

                break;

            case SettingsChangeType.PresetLoad:
            case SettingsChangeType.DocumentLoad:
                HasUnsavedChanges = false;
                break;

            case SettingsChangeType.Automated:
                
                // Automated settings are not supposed to be saved as presets.
                break;

            default:
                // A new change type has to be handled here explicitly or every settings change
                // throws.
                throw new NotImplementedException();
        }
    }

    private void UpdatePresets()
    {
        // If the document's presets have been changed from another PI, we need to refresh our visual settings.
        // We know we have to load them from the doc if there was a visual settings change that was not ours.
        // The old provider's handler is removed first; providers are cached per document, so the
        // same provider is handed out again and would otherwise collect one handler per update.
        if (_embeddedSettingsProvider != null)
        {
            _embeddedSettingsProvider.DataChanged -= EmbeddedSettingsProvider_DataChanged;
        }
        _embeddedSettingsProvider = _rendererActiveDocumentObserver.Source is not null && _rendererActiveDocumentObserver.IsSourceAccessible != false
            ? _settingsProviderFactory.CreateForDocument(_rendererActiveDocumentObserver.Source)
            : null;
        if (_embeddedSettingsProvider != null)
        {
            _embeddedSettingsProvider.DataChanged += EmbeddedSettingsProvider_DataChanged;
        }

        // Always load from user if the source document is swapped out.
        // If the new doc doesn't have visual settings, it'll take on the old presets which could lead to unexpected results.
        _userSettingsProvider.LoadSettings(
            SettingsChangeType.DocumentLoad,
            GetActivePresetSettings(),
            SettingsGroups.Visual
        );
        RaisePropertyChanged(nameof(AllPresets));
    }

    private void EmbeddedSettingsProvider_DataChanged(object sender, StoredDataObjectsModificationsEventArgs e)
    {
        // A nonzero count means the change came from our own write, so reloading would
        // overwrite the settings we just saved.
        if (Interlocked.CompareExchange(ref _embeddedSettingsUpdateCount, 0, 0) == 0)
        {
            _userSettingsProvider.LoadSettings(
                SettingsChangeType.PresetLoad,
                GetActivePresetSettings(),
                SettingsGroups.Visual
            );
            RaisePropertyChanged(nameof(AllPresets));
        }
    }

    public async Task CreatePresetAsync(string name)
    {
        await CreatePresetAsync(name, _defaultVisualSettings);
    }

    public async Task CreatePresetAsync(string name, SettingsData settingsData)
    {
        // Saves the current preset first, or its unsaved edits would be lost when the new preset
        // is loaded.
        if (ActivePreset != default)
        {
            //save the latest changes into the active preset.
            await SaveVisualSettingsIntoActivePresetAsync();
        }

        var preset = new PresetReference(Guid.NewGuid(), GetNextValidPresetName(name));
        await WriteNewPresetAsync(settingsData, preset);
        // Loaded as PresetLoad so HasUnsavedChanges is reset for the new preset.
        _userSettingsProvider.LoadSettings(SettingsChangeType.PresetLoad, settingsData, SettingsGroups.Visual);
        ActivePreset = preset;
    }

    public async Task RenamePresetAsync(Guid presetId, string newName)
    {
        await EnsureLatestPresetChangesAreSavedAsync(presetId);

        try
        {
            await _embeddedSettingsProvider.RenameAsync(presetId, newName);
        }
        catch (Exception e)
        {
            // Wraps any provider failure so callers handle one exception type that carries the
            // preset and document.
            throw new PresetWriteException(new PresetReference(presetId, newName), _embeddedSettingsProvider.Document, e);
        }

        if (ActivePreset.Id == presetId)
        {
            // Updates the name in place on the stored reference and then raises the change by
            // hand.
            _activePreset.Name = newName; //no need to call GetActivePresetSettings() as it's still the same preset.
            RaisePropertyChanged(nameof(ActivePreset));
        }

        RaisePropertyChanged(nameof(AllPresets));
    }

    /// <returns>A reference to the new preset or default if the preset couldn't be found.</returns>
    public async Task<PresetReference> DuplicatePresetAsync(Guid presetId)
    {
        // Throws KeyNotFoundException if the ID is neither active nor stored in the document.
        await EnsureLatestPresetChangesAreSavedAsync(presetId);

        // Also false for an active preset that has never been written to the document.
        if (!_embeddedSettingsProvider.TryGetSettingsData(presetId, out var settings))
        {
            return default;
        }

        //For cultures below we allow a name like "New<sth> 1", so we can't just append something to the name. We would get "New<sth> 1 Copy"
        var preset = new PresetReference(Guid.NewGuid(),
            GetNextValidPresetName(_embeddedSettingsProvider.PresetName(presetId) + " " + Eltador.Localization.VisualSettings.Preset_Duplicate_NameSuffix));
        await WritePresetAsync(settings, preset);
        RaisePropertyChanged(nameof(AllPresets));

        return preset;
    }

    /// <summary>
    /// Exports the settings of a preset into a file, after making sure the latest changes of the active preset are saved.
    /// </summary>
    /// <param name="presetId">The ID of the preset.</param>
    /// <param name="filename">The path and filename to export the preset to.</param>
    public async Task SavePresetToFileAsync(Guid presetId, string filename)
    {
        await EnsureLatestPresetChangesAreSavedAsync(presetId);

        if (_embeddedSettingsProvider.TryGetSettingsData(presetId, out var settings))
        {
            _settingsImporterExporter.Export(filename, settings);
        }
    }

    /// <summary>
    /// Resets all settings for a given preset to default values. If this is the active preset, it will reset the current settings.
    /// </summary>
    /// <param name="id">The ID of the preset.</param>
    public async Task ResetPresetToDefaultAsync(Guid id)
    {
        await EnsureLatestPresetChangesAreSavedAsync(id);

        var presetName = _embeddedSettingsProvider.PresetName(id);
        // Keeps the existing ID and name; only the settings are replaced with the defaults.
        await WritePresetAsync(_defaultVisualSettings, new PresetReference(id, presetName));

        if (ActivePreset.Id == id)
        {
            // Loaded as Automated, so HasUnsavedChanges is left as it is.
            _userSettingsProvider.LoadSettings(SettingsChangeType.Automated, _defaultVisualSettings, SettingsGroups.Visual);
        }
    }

    /// <summary>
    /// Ensures that the editor preset provided is the latest preset in the 3dm file. 
    /// If the preset provided is the currently active one then it first stores the active visual settings in the editor. 
    /// If the preset provided is not active then it ignores this step as it is being updated correctly and on time.
    /// Afterwards it checks the file to see if the provided preset exists.
    /// </summary>
    /// <param name="presetId">The preset reference to check if its in sync with the current one.</param>
    private async Task EnsureLatestPresetChangesAreSavedAsync(Guid presetId)
    {
        // The active preset may exist only in memory; saving it first also creates it in the
        // document.
        if (presetId == ActivePreset.Id)
        {
            //Make sure we don't lose any unsaved current visual settings
            //We should only save the latest currently active settings into the 3DM when the provided preset equals the active one.
            await SaveVisualSettingsIntoActivePresetAsync();
        }
        else if (!_embeddedSettingsProvider.ContainsId(presetId))
        {
            throw new KeyNotFoundException("Invalid preset ID. No data has been stored for this preset ID.");
        }
    }

    public async Task DeletePresetAsync(Guid id)
    {
        if (ActivePreset.Id == id)
        {
            // First throws InvalidOperationException when the active preset is the only one, so
            // the last preset cannot be deleted this way.
            var presetId = AllPresets.First(p => p.Id != id).Id;
            await SetActivePresetAsync(presetId);
        }

        try
        {
            await _embeddedSettingsProvider.DeleteAsync(id);
        }
        catch (Exception e)
        {
            // This lookup runs after the active preset was switched and may itself fail if the ID
            // was never listed.
            throw new PresetWriteException(AllPresets.First(p => p.Id == id), _embeddedSettingsProvider.Document, e);
        }

        RaisePropertyChanged(nameof(AllPresets));
    }

    /// <summary>
    /// Sets the preset with the given name as the active preset.
    /// </summary>
    /// <param name="presetName">The name of the preset to activate.</param>
    /// <exception cref="KeyNotFoundException">
    /// If no preset with the given name exists or the active preset id is not present in the preset settings.
    /// </exception>
    public async Task SetActivePresetByNameAsync(string presetName)
    {
        // Compares with the active name before looking it up, so activating the current preset
        // needs no document access.
        if (ActivePreset.Name == presetName)
        {
            return;
        }

        if (!_embeddedSettingsProvider.ContainsName(presetName))
        {
            throw new KeyNotFoundException("Invalid preset name.");
        }
        
        var matchingPresets = AllPresets.Where(x => x.Name == presetName);
        // Names are not unique in the document; the first match in name order wins.
        if (matchingPresets.Count() > 1)
        {
            _logger.LogWarning("Duplicate preset name detected: " + presetName);
        }

        var id = matchingPresets.FirstOrDefault().Id;
        await SetActivePresetAsync(id);
    }

    /// <summary>
    /// Sets the active preset after doing the required modifications in the web renderer. 
    /// </summary>
    /// <param name="id">The ID of the preset to activate.</param>
    /// <exception cref="KeyNotFoundException">
    /// If the active preset id is not present in the preset settings.
    /// </exception>
    public async Task SetActivePresetAsync(Guid? id)
    {
        if (!id.HasValue)
        {
            throw new ArgumentNullException(nameof(id));
        }

        if (id == ActivePreset.Id)
        {
            return;
        }
        
        if (!_embeddedSettingsProvider.ContainsId(id.Value))
        {
            throw new KeyNotFoundException("Invalid preset ID");
        }

        if (HasUnsavedChanges)
        {
            await SaveVisualSettingsIntoActivePresetAsync();
        }

        // Records the new active ID in the document first, then loads that preset's settings into
        // the user settings.
        await ActivatePresetAsync(AllPresets.Single(p => p.Id == id));
        LoadActivePresetSettings();
    }
    
    /// <summary>
    /// Loads settings of the active preset into the user settings.
    /// </summary>
    public void LoadActivePresetSettings()
    {
        var activePresetSettings = GetActivePresetSettings();
        LoadPresetSettings(activePresetSettings);
    }

    public void LoadPresetSettings(Guid id)
    {
        if (TryGetPresetSettingsById(id, out var presetSettings))
        {
            LoadPresetSettings(presetSettings);
        }
    }

    public void LoadPresetSettings(SettingsData settingsData)
    {
        _userSettingsProvider.LoadSettings(SettingsChangeType.PresetLoad, settingsData, SettingsGroups.Visual);
    }
    
    /// <summary>
    /// Saves the current user settings into the embedded settings for the active preset.
    /// </summary>
    public async Task SaveVisualSettingsIntoActivePresetAsync()
    {
        var preset = ActivePreset;
        // A default reference means no preset was ever chosen, so there is nothing to save to.
        if (preset == default)
        {
            throw new InvalidOperationException("No active preset to save to.");
        }

        var visualSettings = _userSettingsProvider.CurrentSettingsData.GetSettingsProjection(SettingsGroups.Visual).SettingsData;

        // A generated default preset is only written on its first save, so it has to be created
        // here.
        if (_embeddedSettingsProvider.ContainsId(preset.Id))
        {
            await WritePresetAsync(visualSettings, preset);
        }
        else
        {
            await WriteNewPresetAsync(visualSettings, preset);
        }

        HasUnsavedChanges = false;
        PresetSaved?.Invoke(this, new PresetSavedEventArgs(preset));
    }

    private async Task WritePresetAsync(SettingsData settings, PresetReference preset)
    {
        try
        {
            // Raising the counter before the write and lowering it in finally keeps DataChanged
            // from reloading during our own write, even when the write fails.
            Interlocked.Increment(ref _embeddedSettingsUpdateCount);
            await _embeddedSettingsProvider.SetAsync(preset.Id, new EmbeddedData<SettingsData>(preset.Name, settings));
        }
        catch (Exception e)
        {
            throw new PresetWriteException(preset, _embeddedSettingsProvider.Document, e);
        }
        finally
        {
            Interlocked.Decrement(ref _embeddedSettingsUpdateCount);
        }
    }

    private async Task WriteNewPresetAsync(SettingsData settings, PresetReference preset)
    {
        try
        {
            await WritePresetAsync(settings, preset);
            await ActivatePresetAsync(preset);
            RaisePropertyChanged(nameof(AllPresets));
        }
        catch (Exception e)
        {
            // Exceptions from the inner calls are already PresetWriteException and get wrapped a
            // second time here.
            throw new PresetWriteException(preset, _embeddedSettingsProvider.Document, e);
        }
    }

    private async Task ActivatePresetAsync(PresetReference preset)
    {
        try
        {
            Interlocked.Increment(ref _embeddedSettingsUpdateCount);
            await _embeddedSettingsProvider.SetActivePresetIdAsync(preset.Id);
        }
        catch (Exception e)
        {
            throw new PresetWriteException(preset, _embeddedSettingsProvider.Document, e);
        }
        finally
        {
            Interlocked.Decrement(ref _embeddedSettingsUpdateCount);
        }
    }

    /// <summary>
    /// Gets the settings of the active visual preset.
    /// </summary>
    public SettingsData GetActivePresetSettings()
    {
        if (_embeddedSettingsProvider == null)
        {
            return _defaultVisualSettings;
        }

        var id = _embeddedSettingsProvider.ActivePresetId;
        // A missing or stale active ID falls back to the preset whose name sorts first.
        if (id == Guid.Empty || !_embeddedSettingsProvider.TryGetSettingsData(id, out var activeSettingsData))
        {
            //load the available preset with the lowest name
            id = _embeddedSettingsProvider.AllMetadata.OrderBy(x => x.Name).Select(x => x.Id).FirstOrDefault();
        }

        if (id == Guid.Empty) //the file has no presets at all
        {
            //We are here because this document was previously not Eltador-enabled so there's no registered preset.
            //Create a new valid preset
            //Note: We cannot write this preset into the doc here, because this method could be called from within an EmbeddedSettingsProvider.DataChanged callback,
            //so a recursion issue could arise if we overwrite the preset that an according UpdatePresets call is currently handling.
            //Also, we only need to store data the document once the user actually changes the properties, so the doc doesn't get cluttered with unnecessary settings.
            ActivePreset = GenerateDefaultPreset();
            return GenerateDefaultSettingsData();
        }

        if (_embeddedSettingsProvider.TryGetSettingsData(id, out activeSettingsData))
        {
            ActivePreset = new PresetReference(id, _embeddedSettingsProvider.PresetName(id));
            return activeSettingsData;
        }

        _logger.LogError($"Could not load visual preset {id} from document.");
        
        return _defaultVisualSettings;
    }

    public bool TryGetPresetSettingsById(Guid id, out SettingsData presetSettings)
    {
        presetSettings = null;
        
        return _embeddedSettingsProvider?.TryGetSettingsData(id, out presetSettings) ?? false;
    }

    private PresetReference GenerateDefaultPreset()
    {
        // Case-insensitive, so "Preset" and "preset" count as the same name.
        var existingNames = new HashSet<string>(_embeddedSettingsProvider.AllMetadata.Select(m => m.Name), StringComparer.InvariantCultureIgnoreCase);
        var presetName = NameHelper.GetNextValidIndexName(existingNames, Eltador.Localization.VisualSettings.Preset_Autogenerated_Name, " ");
        return new PresetReference(Guid.NewGuid(), presetName);
    }

    private SettingsData GenerateDefaultSettingsData()
    {
        var settingsProjection = SettingsProjector.CreateProjection(_userSettingsProvider.RetrieveUserProfileSettings(), SettingsGroups.Visual);

        // Takes the user-profile values only when the profile has visual settings of its own.
        if (!settingsProjection.OwnedValues.Any())
        {
            // if the project settings don't include any visual settings we use our defaults
            return _defaultVisualSettings;
        }

        return settingsProjection.SettingsData;
    }

    /// <summary>
    /// Checks if a preset with the given name already exists and returns a new alternate name, if so.
    /// </summary>
    public string GetNextValidPresetName(string name)
    {
        // Compares case-insensitively and appends an index after a space when the name is taken.
        return NameHelper.GetNextValidIndexName(new HashSet<string>(AllPresets.Select(m => m.Name), StringComparer.InvariantCultureIgnoreCase), name, " ");
    }

    /// <summary>
    /// Occurs after <see cref="SaveVisualSettingsIntoActivePresetAsync()"/> was called and has successfully completed.
    /// </summary>
    public event EventHandler<PresetSavedEventArgs> PresetSaved;
}
