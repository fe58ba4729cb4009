using System;
using System.Collections.Generic;

namespace WelsaZa.Helpers
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The value under the key, or the type's default when the key is absent.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? value : default;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}
