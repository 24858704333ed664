using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Random helpers for collections, callable as HelperFunctions.X(list) or list.X().
/// </summary>
public static class HelperFunctions
{
    /// <summary>
    /// One element picked with equal chance; throws on an empty collection.
    /// </summary>
    public static T ChooseRandomly<T>(this IEnumerable<T> items)
    {
        List<T> list = items.ToList();
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates).
    /// </summary>
    public static void Shuffle<T>(this IList<T> items)
    {
        for (int i = items.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = items[i];
            items[i] = items[j];
            items[j] = temp;
        }
    }
}
