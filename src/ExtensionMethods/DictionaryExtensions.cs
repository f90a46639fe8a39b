namespace Eltador.ExtensionMethods;

public static class DictionaryExtensions
{
    /// <summary>
    /// Stores addValue(key) for a new key, else updateValue(key, current value).
    /// </summary>
    public static TValue AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> addValue, Func<TKey, TValue, TValue> updateValue)
    {
        return dictionary[key] = dictionary.TryGetValue(key, out var current) ? updateValue(key, current) : addValue(key);
    }
}
