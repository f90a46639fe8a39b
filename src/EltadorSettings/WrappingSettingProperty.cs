using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.EltadorSettings;

/// <summary>
/// A setting property that wraps a getter and a setter function while still exposing the standard ICurrentSingleSetting interface.
/// </summary>
[SuppressMessage("Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
public class WrappingSettingProperty<T> : ObservableObject, ICurrentSingleSetting<T>
{
    /// <summary>
    /// The setting keeps no value of its own; reads and writes all go through these functions.
    /// </summary>
    private readonly Action<T> _setter;
    private readonly Func<T> _getter;

    /// <summary>
    /// Creates a new wrapping setting with the given setter and getter functions.
    /// </summary>
    /// <param name="setter">Setter function that sets the value of the setting.</param>
    /// <param name="getter">Getter function that gets the value of the setting.</param>
    /// <param name="changeSource">If the specified properties are used in the getter, the property can listen to a change
    /// via the changeSource event notifications (INotifyPropertyChanged event handler will be created weakly!).
    /// This may lead to premature invalidation of any bindings in favor of some fuzziness of invalidation protocols between PIs.</param>
    /// <param name="properties">List of properties to watch for changes.</param>
    public WrappingSettingProperty(Action<T> setter, Func<T> getter, INotifyPropertyChanged changeSource = null, params string[] properties)
    {
        _setter = setter;
        _getter = getter;
        
        if (changeSource != null)
        {
            // Only the listed properties trigger a refresh; with no names given, the filtering is
            // left to the weak event manager.
            PropertyChangedWeakEventManager.AddHandler(changeSource, (s, e) => RaisePropertyChanged(nameof(ActiveValue)), this, properties);
        }
    }

    /// <summary>
    /// Getting always returns the default value; setting is not supported.
    /// </summary>
    /// <value>
    /// The serialized value.
    /// </value>
    /// <exception cref="System.NotSupportedException"></exception>
    public T SerializedValue { get => default; set => throw new NotSupportedException(); }
    /// <summary>
    /// Getting/Setting the value.
    /// </summary>
    /// <value>
    /// The active value.
    /// </value>
    public T ActiveValue { get => _getter(); set { _setter(value); RaisePropertyChanged(nameof(ActiveValue)); } }
    /// <summary>
    /// Never locked, so the active and serialized values cannot be told apart; trying to lock
    /// throws.
    /// </summary>
    public bool IsLocked { get => false; set => throw new NotSupportedException(); }
    /// <summary>
    /// Will always return false and
    /// will not set something to default.
    /// </summary>
    /// <returns>false</returns>
    public bool CanSetToDefault => false;
    /// <summary>
    /// Returns false because there is no default value to restore.
    /// </summary>
    public bool SetToDefault() => false;
}
