/*
 * Exposes the show-on-screen-help setting as a bindable IsExpanded flag and raises its change
 * notification whenever that setting changes, so edits made elsewhere also reach bindings.
 */
using Eltador.EltadorSettings;

namespace Eltador.Renderer.Help
{
    public class HelpPanelState : ObservableObject
    {
        private readonly ISettingsDataProvider _settingsDataProvider;

        public bool IsExpanded
        {
            get => _settingsDataProvider.CurrentSettingsData.GetValue<Setting.ShowOnScreenHelp, bool>();
            set
            {
                // Every assignment writes the value and saves the general settings at once, even
                // when the value is unchanged.
                _settingsDataProvider.CurrentSettingsData.SetValue<Setting.ShowOnScreenHelp, bool>(value);
                _settingsDataProvider.SaveGeneralSettings();
            }
        }

        public HelpPanelState(ISettingsDataProvider settingsDataProvider)
        {
            _settingsDataProvider = settingsDataProvider;

            _settingsDataProvider.CurrentSettingsData.SettingChanged += CurrentSettingsData_SettingChanged;
        }

        private void CurrentSettingsData_SettingChanged(object sender, SettingChangedEventArgs e)
        {
            if (e.SettingType == typeof(Setting.ShowOnScreenHelp))
            {
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }
    }
}
