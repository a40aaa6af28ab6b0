using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    public class CompareResults<T1, T2>
    {
        #region Properties

        /// <summary>
        /// The items from the first list that are present in the second list
        /// </summary>
        public IEnumerable<T1> Same { get; private set; }

        /// <summary>
        /// The items from the first list that are not present in the second list
        /// </summary>
        public IEnumerable<T1> Removed { get; private set; }

        /// <summary>
        /// The items from the second list that were not present in the first list
        /// </summary>
        public IEnumerable<T2> Added { get; private set; }

        #endregion

        #region Construction

        public CompareResults(IEnumerable<T1> s, IEnumerable<T1> r, IEnumerable<T2> a)
        {
            Same = s;
            Removed = r;
            Added = a;
        }
        #endregion
    }

    public class CompareIndexedResults<T1, T2>
    {
        #region Properties

        /// <summary>
        /// The items from the first list that are present in the second list.
        /// The first item in each pair is the index where the item is present in the second list.
        /// The second item in the pair is the item from the first list.
        /// </summary>
        public IEnumerable<Pair<int, T1>> Same { get; private set; }

        /// <summary>
        /// The items from the first list that are not present in the second list
        /// </summary>
        public IEnumerable<T1> Removed { get; private set; }

        /// <summary>
        /// The items from the second list that are not present in the first list.
        /// The first item in each pair is the index that the item occupies in the second list.
        /// The second item is the item from the second list.
        /// </summary>
        public IEnumerable<Pair<int, T2>> Added { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instnace of this class
        /// </summary>
        /// <param name="s">Same</param>
        /// <param name="r">Removed</param>
        /// <param name="a">Added</param>
        public CompareIndexedResults(IEnumerable<Pair<int, T1>> s, IEnumerable<T1> r, IEnumerable<Pair<int, T2>> a)
        {
            Same = s;
            Removed = r;
            Added = a;
        }
        #endregion
    }

    /// <summary>
    /// Enumeration helpers. Several overloads take the non-generic IEnumerable and skip or cast
    /// items per call.
    /// </summary>
    public static class IEnumerableUtility
    {
        /// <summary>
        /// Gets the smallest int from the enumeration
        /// </summary>
        /// <typeparam name="T1">The type of object in the enumeration</typeparam>
        /// <typeparam name="T2">The type that will be compared using the &lt; operator</typeparam>
        /// <param name="e">The enumeration</param>
        /// <param name="selector">The selector used to find the type to perform the comparison on</param>
        /// <returns>The smallest value from the enumeration based on the type that the selector selects</returns>
        public static T1 Smallest<T1, T2>(this IEnumerable<T1> e)
        {
            return Smallest(e, item => item);
        }

        public static T1 Smallest<T1, T2>(this IEnumerable<T1> e, Func<T1, T2> selector)
        {
            return Smallest(e, selector, Comparer<T2>.Default);
        }

        public static T1 Smallest<T1, T2>(this IEnumerable<T1> e, Func<T1, T2> selector, IComparer<T2> comparer)
        {
            return LargestOrSmallest(e, selector, comparer, result => result < 0);
        }

        /// <summary>
        /// Gets the largest int from the enumeration
        /// </summary>
        /// <typeparam name="T1">The type of object in the enumeration</typeparam>
        /// <typeparam name="T2">The type that will be compared using the &gt; operator</typeparam>
        /// <param name="e">The enumeration</param>
        /// <param name="selector">The selector used to find the type to perform the comparison on</param>
        /// <returns>The largest value from the enumeration based on the type that the selector selects</returns>

        public static T1 Largest<T1, T2>(this IEnumerable<T1> e)
        {
            return Largest(e, item => item);
        }

        public static T1 Largest<T1, T2>(this IEnumerable<T1> e, Func<T1, T2> selector)
        {
            return Largest(e, selector, Comparer<T2>.Default);
        }

        public static T1 Largest<T1, T2>(this IEnumerable<T1> e, Func<T1, T2> selector, IComparer<T2> comparer)
        {
            return LargestOrSmallest(e, selector, comparer, result => result > 0);
        }

        /// <summary>
        /// Throws ArgumentException on an empty sequence. The picker needs a strict win to replace
        /// the current pick, so on ties the earliest item is kept. For example, Largest over keys
        /// 3, 7, 7 returns the first item with 7.
        /// </summary>
        private static T1 LargestOrSmallest<T1, T2>(this IEnumerable<T1> e, Func<T1, T2> selector, IComparer<T2> comparer, Func<int, bool> picker)
        {
            var it = e.GetEnumerator();
            if (!it.MoveNext())
            {
                throw new ArgumentException("No items in enumeration!");
            }

            T1 smallest = it.Current;
            T2 smallestT = selector(smallest);

            while (it.MoveNext())
            {
                T2 newT = selector(it.Current);
                int result = comparer.Compare(newT, smallestT);
                if (picker(result))
                {
                    smallestT = newT;
                    smallest = it.Current;
                }
            }

            return smallest;
        }

        /// <summary>
        /// Determines whether all the items in the enumeration select the same value.
        /// </summary>
        /// <typeparam name="T1">The type of element in the enumeration</typeparam>
        /// <typeparam name="T2">The type of value to select that will be used for the comparison</typeparam>
        /// <param name="e">The enumeration</param>
        /// <param name="selector">The selector that is used to select the value to perform the comparison on</param>
        /// <returns>true if all items selected the same value or false otherwise</returns>
        public static bool Same<T1, T2>(this IEnumerable<T1> e, Func<T1, T2> selector)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }

            var it = e.GetEnumerator();
            // An empty sequence counts as all the same.
            if (!it.MoveNext())
            {
                return true;
            }
            T2 similar = selector(it.Current);
            while (it.MoveNext())
            {
                T2 curr = selector(it.Current);
                if (!EqualityComparer<T2>.Default.Equals(similar, curr))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Simple wrapper to use in conjunction with NotifyPropertyIsChanged.AnyExist()
        /// </summary>
        public static bool AnyExist<T>(this IEnumerable<T> e)
        {
            if (e == null)
            {
                return false;
            }
            else
            {
                return e.Any();
            }
        }

        /// <summary>
        /// Simple wrapper around the Linq Any() method
        /// </summary>
        public static bool AnyExist<T>(this IEnumerable<T> e, Func<T, bool> condition)
        {
            if (e == null)
            {
                return false;
            }
            else
            {
                return e.Any(condition);
            }
        }

        /// <summary>
        /// Compares to enumerations of items
        /// </summary>
        /// <param name="e1">The first enumeration</param>
        /// <param name="e2">The second enumeration</param>
        /// <param name="comp">The comparison delegate that takes the item from the first enumeration and the item from the second enumeration</param>
        /// <returns>A CompareResults object that contains the comparison information</returns>
        public static CompareResults<T1, T2> Compare<T1, T2>(this IEnumerable<T1> e1, IEnumerable<T2> e2, Func<T1, T2, bool> comp)
        {
            List<T1> same = new List<T1>();
            List<T1> removed = new List<T1>();
            List<T2> added = new List<T2>();

            // Copied so matched items can be struck out without touching e2. Each item of e2 pairs
            // with at most one item of e1, taking the first match in e2's order.
            List<T2> list2 = e2.ToList();

            foreach (var item1 in e1)
            {
                int index = list2.FindIndex(item2 => comp(item1, item2));

                if (index >= 0)
                {
                    same.Add(item1);
                    list2.RemoveAt(index); // ensures that this item from the second list won't 
                                        // match an item from the first list twice
                }
                else
                {
                    removed.Add(item1);
                }
            }
            // Whatever was never matched is reported as added, in e2's order.
            foreach (var item2 in list2)
            {
                added.Add(item2);
            }

            return new CompareResults<T1, T2>(same, removed, added);
        }

        /// <summary>
        /// Provides a comparison between two sets of items and provides an index into the results.
        /// </summary>
        /// <typeparam name="T1">The type in the first enumeration</typeparam>
        /// <typeparam name="T2">The type in the second enumeration</typeparam>
        /// <param name="e1">The first enumeration</param>
        /// <param name="e2">The second enumeration</param>
        /// <param name="comp">The comparison delegate that takes the item from the first enumeration and the item from the second enumeration</param>
        public static CompareIndexedResults<T1, T2> IndexedCompare<T1, T2>(this IEnumerable<T1> e1, IEnumerable<T2> e2, Func<T1, T2, bool> comp)
        {
            var items1 = new List<Pair<int, T1>>();
            var items2 = new List<Pair<int, T2>>();

            var same = new List<Pair<int, T1>>();
            var removed = new List<T1>();
            var added = new List<Pair<int, T2>>();

            // Each entry carries its original position in e2. Later removals do not change the
            // reported indices.
            e2.ForEach((item, index) => items2.Add(new Pair<int, T2>(index, item)));

            foreach (var item1 in e1)
            {
                var pair = items2.FirstOrDefault(newpair => comp(item1, newpair.Second));

                if (pair != null)
                {
                    same.Add(new Pair<int, T1>(pair.First, item1));
                    // Pair does not override Equals, so this removes exactly the matched entry,
                    // even when other entries hold equal values.
                    items2.Remove(pair); // ensures that this item from the second list won't 
                    // match an item from the first list twice
                }
                else
                {
                    removed.Add(item1);
                }
            }
            foreach (var item2 in items2)
            {
                added.Add(item2);
            }

            return new CompareIndexedResults<T1, T2>(same, removed, added);
        }

        public static void DoNTimes(int N, Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // N of zero or less runs the action no times.
            for (int i = 0; i < N; i++)
            {
                action();
            }
        }

        /// <summary>
        /// Gives the item after item in next; false when there is none.
        /// </summary>
        public delegate bool TryGetNext<T>(T item, out T next);

        /// <summary>
        /// Yields item and then each next item while GetNext gives one.
        /// </summary>
        public static IEnumerable<T> RecursiveTraverse<T>(T item, TryGetNext<T> GetNext)
        {
            yield return item;
            T next;
            while (GetNext(item, out next))
            {
                yield return next;
                item = next;
            }
        }

        /// <summary>
        /// A sequence holding only item.
        /// </summary>
        public static IEnumerable<T> MakeEnum<T>(this T item)
        {
            yield return item;
        }

        public static IEnumerable<T> RecursiveTraverse<T>(this T item, Func<T, T> GetNext)
        {
            // Stops on null or on a node that returns itself. The check compares only with the
            // immediate successor.
            while (item != null)
            {
                yield return item;
                T next = GetNext(item);
                if (item.Equals(next))
                {
                    yield break; // infinite loop, prevent this
                }
                item = next;
            }
        }

        public static IEnumerable<T> RecursiveTraverse<T>(T item, Func<T, T> GetNext, int max)
        {
            int i = 0;
            // Yields at most max items, and none when max is zero or less.
            while (item != null && i < max)
            {
                yield return item;
                T next = GetNext(item);
                if (item.Equals(next))
                {
                    yield break; // infinite loop, prevent this
                }
                item = next;
                i++;
            }
        }

        public static IEnumerable<T> Distinct<T, Key>(this IEnumerable<T> e, Func<T, Key> selector)
        {
            return e.Distinct(selector, EqualityComparer<Key>.Default);
        }

        public static IEnumerable<T> Distinct<T, Key>(this IEnumerable<T> e, Func<T, Key> selector, IEqualityComparer<Key> comparer)
        {
            // These checks run at call time, not on enumeration, because this method is not an
            // iterator.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (selector == null)
            {
                throw new ArgumentNullException("selector");
            }
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            // GroupBy keeps groups in order of first appearance, so the first item for each key is
            // kept, in its original position.
            return e.GroupBy(selector, comparer)
                   .Select(g => g.First());
        }

        /// <summary>
        /// Determines whether both enumerations have the same number of items and each item in e
        /// matches the item at the same position in other according to the compare delegate
        /// </summary>
        /// <param name="e">The first enumeration</param>
        /// <param name="other">The second enumeration</param>
        /// <param name="compare">The comparison delegate applied to each pair of items</param>
        public static bool CompareAll<T1, T2>(this IEnumerable<T1> e, IEnumerable<T2> other,
            Func<T1, T2, bool> compare)
        {
            var i1 = e.GetEnumerator();
            var i2 = other.GetEnumerator();

            bool b1 = i1.MoveNext();
            bool b2 = i2.MoveNext();

            while (b1 && b2)
            {
                if (!compare(i1.Current, i2.Current))
                {
                    return false;
                }
                b1 = i1.MoveNext();
                b2 = i2.MoveNext();
            }
            // Both must run out together. Two empty sequences compare as true.
            return b1 == b2;
        }

        public static bool SameItems<T>(this IEnumerable<T> e, IEnumerable<T> other)
        {
            var i1 = e.GetEnumerator();
            var i2 = other.GetEnumerator();

            bool b1 = i1.MoveNext();
            bool b2 = i2.MoveNext();

            while (b1 && b2)
            {
                if (!EqualityComparer<T>.Default.Equals(i1.Current, i2.Current))
                {
                    return false;
                }
                b1 = i1.MoveNext();
                b2 = i2.MoveNext();
            }
            return b1 == b2;
        }

        /// <summary>
        /// A helper method used to do some operation on a set of items in an enumeration
        /// </summary>
        /// <param name="e">The enumeration to perform the operation on</param>
        /// <param name="action">The action to perform on each item of the enumeration</param>
        public static void ForEach<T>(this IEnumerable<T> e, Action<T> action)
        {
            foreach (var item in e)
            {
                action(item);
            }
        }

        public static void ForEach(this IEnumerable e, Action<object> action)
        {
            foreach (var item in e)
            {
                action(item);
            }
        }

        public static void ForEach<T>(this IEnumerable e, Action<T> action)
        {
            foreach (var item in e)
            {
                if (item is T)
                {
                    action((T)item);
                }
            }
        }

        /// <summary>
        /// A helper method used to do some operation on a set of items in an enumeration
        /// and provides an index into the results
        /// </summary>
        /// <param name="e">The enumeration to perform the operation on</param>
        /// <param name="action">The action to perform on each item of the enumeration.
        /// The current index is also passed in to the delegate</param>
        public static void ForEach<T>(this IEnumerable<T> e, Action<T, int> action)
        {
            int i = 0;
            foreach (var item in e)
            {
                action(item, i);
                i++;
            }
        }

        public static void ForEach<T>(this IEnumerable e, Action<T, int> action)
        {
            int i = 0;
            // The index counts every item, including those skipped for not being T, so it is the
            // position in the whole sequence.
            foreach (var item in e)
            {
                if (item is T)
                {
                    action((T)item, i);
                }
                i++;
            }
        }

        public static void ForEach(this IEnumerable e, Action<object, int> action)
        {
            int i = 0;
            foreach (var item in e)
            {
                action(item, i);
                i++;
            }
        }

        public static bool Any(this IEnumerable e, Func<object, bool> condition)
        {
            return (from object item in e
                    where condition(item)
                    select item).Any();
        }

        public static bool Any<T>(this IEnumerable e, Func<T, bool> condition)
        {
            // OfType drops nulls as well as items of other types.
            return (from item in e.OfType<T>()
                    where condition(item)
                    select item).Any();
        }

        public static bool MoreThan<T>(this IEnumerable<T> e, int num)
        {
            return MoreThan(e, num, item => true);
        }

        public static bool MoreThan<T>(this IEnumerable<T> e, int num, Func<T, bool> filter)
        {
            int count = 0;
            foreach (var item in e)
            {
                if (filter(item))
                {
                    count++;
                    // Stops reading after the (num + 1)th match. A negative num returns true even
                    // for an empty sequence.
                    if (count > num)
                    {
                        break;
                    }
                }
            }
            return count > num;
        }

        public static bool LessThan<T>(this IEnumerable<T> e, int num)
        {
            return LessThan(e, num, item => true);
        }

        public static bool LessThan<T>(this IEnumerable<T> e, int num, Func<T, bool> filter)
        {
            int count = 0;
            foreach (var item in e)
            {
                if (filter(item))
                {
                    count++;
                    // Stops at the num-th match. With num of zero or less the result is always
                    // false.
                    if (count >= num)
                    {
                        break;
                    }
                }
            }
            return count < num;
        }
    }
}
