/*
 * Property-change event arguments that also carry the setting's new value.
 */
using System.ComponentModel;

namespace Eltador;

public class ProjectSettingChangedEventArgs : PropertyChangedEventArgs
{
    public ProjectSettingChangedEventArgs(string settingName, object value) : base(settingName)
    {
        this.Value = value;
    }

    public object Value { get; }
}
