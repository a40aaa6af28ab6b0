using System.Collections.Generic;

namespace SELLELIN.Tools
{
    public static class DictionaryUtility
    {
        /// <summary>
        /// Stores value under key, replacing what the key held.
        /// </summary>
        public static void Replace<K, V>(this IDictionary<K, V> dictionary, K key, V value)
        {
            dictionary[key] = value;
        }
    }
}
