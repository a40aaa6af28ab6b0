/*
 * Extension methods that add every item of a sequence to a collection in sequence order,
 * optionally passing each item through a converter first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    public static class ICollectionUtility
    {
        #region Public

        public static void AddAll<T>(this ICollection<T> c, IEnumerable<T> items)
        {
            items.ForEach(item => c.Add(item));
        }

        public static void AddAll<T1, T2>(this ICollection<T1> c, IEnumerable<T2> items, Func<T2, T1> converter)
        {
            c.AddAll(items.Select(converter));
        }

        #endregion
    }
}
