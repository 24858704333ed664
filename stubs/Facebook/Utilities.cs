// Stand-in for Facebook.Unity.Utilities (Facebook SDK for Unity): typed reads of a parsed result.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class Utilities
    {
        // True only if the key is there and its value is a T.
        public static bool TryGetValue<T>(this IDictionary<string, object> dictionary, string key, out T value)
        {
            object obj;
            if (dictionary.TryGetValue(key, out obj) && obj is T)
            {
                value = (T)obj;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
