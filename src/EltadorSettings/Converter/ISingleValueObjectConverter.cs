namespace Eltador.EltadorSettings.Converter
{
    /// <summary>
    /// Maps a setting's typed value to the object form the renderer expects; TSetting only
    /// constrains which setting this converter belongs to.
    /// </summary>
    public interface ISingleValueObjectConverter<in TSetting, TValue>
        where TSetting : ISingleValueObject<TValue>
    {
        /// <summary>
        /// Converts a <see cref="ISingleValueObject{T}" /> value to an object as it is expected at the renderer.
        /// </summary>
        /// <param name="value">A value to convert.</param>
        /// <returns>The value as expected by the renderer.</returns>
        object Convert(TValue value);
    }
}
