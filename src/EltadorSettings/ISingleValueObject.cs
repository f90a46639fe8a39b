using System.ComponentModel;

namespace Eltador.EltadorSettings
{
    /// <summary>
    /// An object that wraps a single value.
    /// </summary>
    public interface ISingleValueObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the wrapped value.
        /// </summary>
        object? Value { get; }
    }

    /// <summary>
    /// An object that wraps a single typed value with a default.
    /// </summary>
    public interface ISingleValueObject<T> : ISingleValueObject
    {
        /// <summary>
        /// Gets or sets the wrapped value.
        /// </summary>
        new T Value { get; set; }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        T DefaultValue { get; }
    }
}
