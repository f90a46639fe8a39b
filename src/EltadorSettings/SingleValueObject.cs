namespace Eltador.EltadorSettings;

/// <summary>
/// Base of the setting classes: holds one value, starts at <see cref="DefaultValue"/> and notifies
/// when the value changes.
/// </summary>
public abstract class SingleValueObject<T> : ObservableObject, ISingleValueObject<T>, ISettingValue
{
	private T _value;

	protected SingleValueObject()
	{
		_value = DefaultValue;
	}

	public virtual T DefaultValue => default!;

	public T Value
	{
		get => _value;
		set => SetProperty(ref _value, value);
	}

	object? ISingleValueObject.Value => _value;

	Type ISettingValue.ValueType => typeof(T);

	void ISettingValue.Assign(object? value) => Value = (T)value!;
}

/// <summary>
/// Lets the settings store copy a value into a setting whose type it only knows at run time.
/// </summary>
internal interface ISettingValue : ISingleValueObject
{
	Type ValueType { get; }

	void Assign(object? value);
}
