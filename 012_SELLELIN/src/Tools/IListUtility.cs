using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Sorted insertion helpers. The list must already be ordered by the same comparer.
    /// </summary>
    public static class IListUtility
    {
        /// <summary>
        /// The size of the list where a binary search is switched for a linear
        /// search for adding an item in order
        /// </summary>
        private const int LINEAR_INSERT_SIZE = 3;

        /// <summary>
        /// Adds an item in order into the list specified.
        /// This method uses a binary search to add the item in order.
        /// </summary>
        /// <typeparam name="T">The type of items in the list</typeparam>
        /// <param name="list">The list to add the item to</param>
        /// <param name="item">The item to add</param>
        public static void AddInOrder<T>(this IList<T> list, T item)
        {
            AddInOrder(list, item, Comparer<T>.Default);
        }

        /// <summary>
        /// Adds an item in order into the list specified.
        /// This method uses a binary search to add the item in order.
        /// A custom comparison delegate is provided.
        /// </summary>
        /// <typeparam name="T">The type of items in the list</typeparam>
        /// <param name="list">The list to add the item to</param>
        /// <param name="item">The item to add</param>
        public static void AddInOrder<T>(this IList<T> list, T item, IComparer<T> compare)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            if (compare == null)
            {
                throw new ArgumentNullException("compare");
            }
            // An empty list gives high = -1, which falls to the linear step and inserts at 0.
            AddInOrder(list, item, 0, list.Count - 1, compare);
        }

        /// <summary>
        /// The recursive call that implements a binary search for the proper place to 
        /// insert the item once the input has been validated.
        /// </summary>
        /// <typeparam name="T">The type of item to add</typeparam>
        /// <param name="list">The list to add item to</param>
        /// <param name="item">The item to add</param>
        /// <param name="low">The low index of the search space</param>
        /// <param name="high">The high index of the search space</param>
        private static void AddInOrder<T>(IList<T> list, T item, int low, int high, IComparer<T> compare)
        {
            int diff = high - low;

            if (diff <= LINEAR_INSERT_SIZE)
            {
                LinearAddInOrder(list, item, low, high, compare);
            }
            else
            {
                // mid stays inside both halves searched next, so the window shrinks by about half
                // each step until it is at most LINEAR_INSERT_SIZE wide.
                int mid = low + diff / 2;
                int result = compare.Compare(item, list[mid]);
                if (result < 0)
                {
                    AddInOrder(list, item, low, mid, compare);
                }
                else if (result > 0)
                {
                    AddInOrder(list, item, mid, high, compare);
                }
                else // they are equal
                {
                    // An item equal to list[mid] goes before it.
                    list.Insert(mid, item);
                }
            }
        }

        private static void LinearAddInOrder<T>(IList<T> list, T item, int low, int high, IComparer<T> compare)
        {
            int i;
            // Inserts before the first larger item, so here equal items end up after existing
            // equals. Example: [1, 3, 5] with 4 compares against 1, 3 and 5, then inserts at 2.
            for (i = low; i <= high; i++)
            {
                if (compare.Compare(item, list[i]) < 0)
                {
                    list.Insert(i, item);
                    return;
                }
            }
            // No larger item in the window, so the item goes at high + 1.
            list.Insert(i, item);
        }

        /// <summary>
        /// Adds a set of items to a list maintaining the same order as when they were added in.
        /// </summary>
        /// <typeparam name="T">The type of item in the list</typeparam>
        /// <param name="list">The list to add items to</param>
        /// <param name="items">The items to add to the list</param>
        public static void AddAllInOrder<T>(this IList<T> list, IEnumerable<T> items)
        {
            AddAllInOrder(list, items, Comparer<T>.Default);
        }

        /// <summary>
        /// Adds a set of items to a list maintaining the same order as when they were added in.
        /// A custom comparing delegate is provided.
        /// </summary>
        /// <typeparam name="T">The type of item in the list</typeparam>
        /// <param name="list">The list to add items to</param>
        /// <param name="items">The items to add to the list</param>
        /// <param name="compare">The custom comparison delegate</param>
        public static void AddAllInOrder<T>(this IList<T> list, IEnumerable<T> items, IComparer<T> compare)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            if (compare == null)
            {
                throw new ArgumentNullException("compare");
            }

            // Each item is inserted on its own, so the list stays sorted after every step.
            items.ForEach(item => list.AddInOrder(item, compare));
        }

        /// <summary>
        /// Removes the first item; false for an empty list.
        /// </summary>
        public static bool RemoveFirst<T>(this IList<T> list)
        {
            return list.RemoveFirst(item => true);
        }

        /// <summary>
        /// Removes the last item; false for an empty list.
        /// </summary>
        public static bool RemoveLast<T>(this IList<T> list)
        {
            if (list.Count == 0)
                return false;
            list.RemoveAt(list.Count - 1);
            return true;
        }

        /// <summary>
        /// Removes the first instance of an element that satisfies the predicate from
        /// the list.
        /// </summary>
        /// <typeparam name="T">The type of element in the list</typeparam>
        /// <param name="list">The list to remove items from</param>
        /// <param name="predicate">The predicate to evaluate to determine
        /// if an item should be removed</param>
        /// <returns>Whether the item was found or not</returns>
        public static bool RemoveFirst<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes all occurrences of an element that passes the predicate
        /// </summary>
        /// <typeparam name="T">The type of element in the list to remove</typeparam>
        /// <param name="list">The list to remove items from</param>
        /// <param name="predicate">The predicate to evaluate to determine if
        /// an item should be removed</param>
        public static void RemoveAll<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    // Steps back so the item that shifted into slot i is also tested.
                    i--;
                }
            }
        }
    }
}
