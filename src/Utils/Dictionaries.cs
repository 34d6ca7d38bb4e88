using System.Collections.Generic;

namespace RALRAREX.Application.Utils
{
    public static class Dictionaries
    {
        /// <summary>
        /// The value for key; null when the key is missing or the dictionary is null.
        /// </summary>
        public static TValue? TryGetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : struct
        {
            if (dictionary != null && dictionary.TryGetValue(key, out TValue value))
            {
                return value;
            }
            return null;
        }
    }
}
