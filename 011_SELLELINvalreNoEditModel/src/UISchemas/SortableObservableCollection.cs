using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELLELIN.valreNo.EditModel.UISchemas
{
    /// <summary>
    /// Extends ObservableCollection by allowing sorting over the observable collection.
    /// </summary>
    /// <typeparam name="T">Item Type</typeparam>
    /// <remarks>
    /// <para>There are several sort algorithms to choose from:
    /// <list type="bullet">
    ///  <item><description>Selection sort</description> - Choose this sort algorithm if memory consumption is important</item>
    ///  <item><description>Merge sort</description> - Choose this sort algorithm if speed is most important but memory is not important</item>
    ///  <item><description>Insertion sort</description> - Chosoe this sort algorithm if you are unsure of the type of the incoming data.
    ///  Typicall returns results that are similar to merge sort unless the incoming data is already sorted - in which case the performance can be orders of magnitude faster.</item>
    /// </list>
    /// </para>
    /// 
    /// <para>The default sort algorithm is Merge Sort</para>
    /// </remarks>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Ranges spanning this many indexes or fewer (r - l &lt;= 10, so up to 11 items) are
        /// handed to insertion sort instead of being split further by merge sort.
        /// </summary>
        private const int CUTOFF = 10;
        private SortAlgorithm m_algorithm = SortAlgorithm.MERGE;

        /// <summary>
        /// Initializes a new instance of SortableObservableCollection
        /// </summary>
        public SortableObservableCollection()
            : base()
        {
        }


        /// <summary>
        /// Initializes a new instance of SortableObservableCollection
        /// </summary>
        /// <param name="algorithm">Determines which algorithm to use to sort</param>
        public SortableObservableCollection(SortAlgorithm algorithm)
            : this()
        {
            // Chooses the algorithm that the parameterless Sort overloads dispatch to; the
            // SelectionSort, InsertionSort and MergeSort methods can still be called directly
            // whatever this is set to.
            this.m_algorithm = algorithm;
        }


        /// <summary>
        /// This enum determines the type of sort algorithm to use
        /// </summary>
        /// <remarks>Default selection is MERGE</remarks>
        public enum SortAlgorithm
        {
            /// <summary>
            /// Sort using Seletion Sort
            /// </summary>
            /// <remarks>consumes lest amount of memory - but, may be slower in some scenarios</remarks>
            SELECTION,
            
            /// <summary>
            /// Sort using Insertion Sort
            /// </summary>
            /// <remarks>
            /// This algorithm should be used only when the incoming data in unsorted.  
            /// For example: assume a data sorted using insertion so there would be approximatly 3 insertions per item
            /// then, the total number of comparisons would be approximatly N time 1 + 3 where N = number of items in the list.</remarks>
            INSERTION,
            
            /// <summary>
            /// Sort using Merge Sort
            /// </summary>
            /// <remarks>consumes the most amount of memory, but, in many large applications this turns out to be the best algorithm for performance</remarks>
            MERGE
        }



        /// <summary>
        /// Sorts the observable collection using the default comparer
        /// </summary>
        /// <remarks>The sort algorith by default is Merge Sort.  See <see cref="SelectionSort"/>, <see cref="InsertionSort"/> and <see cref="Sort(IComparer)"/></remarks>
        public void Sort()
        {
            // Comparer<T>.Default throws at compare time if T implements neither IComparable<T>
            // nor IComparable, so an empty or single-item collection may sort without error while
            // a larger one fails.
            this.Sort(Comparer<T>.Default);
        }


        /// <summary>
        /// Sorts the observable collection using the provided Comparer
        /// </summary>
        /// <param name="comparer">Comparer used for ordering items</param>
        public void Sort(IComparer<T> comparer)
        {
            // Every path sorts ascending; descending order is only reachable through the overloads
            // that take an ascend flag.
            switch (this.m_algorithm)
            {
                case SortableObservableCollection<T>.SortAlgorithm.SELECTION:
                    SelectionSort(comparer);
                    break;
                case SortableObservableCollection<T>.SortAlgorithm.INSERTION:
                    InsertionSort(comparer);
                    break;
                // MERGE and any undefined enum value both fall through to merge sort.
                default:
                    MergeSort(comparer);
                    break;
            }
        }

    
        /// <summary>
        /// Get the specific comparison for the algorithms in this class
        /// </summary>
        /// <param name="a">The item collection</param>
        /// <param name="i">first compare index</param>
        /// <param name="j">second compare index</param>
        /// <param name="ascend"><b>true</b> if order is ascending</param>
        /// <param name="comparer">The comparer to compare the elements in the collection</param>
        /// <returns><b><i>true</i></b> if the item at <paramref name="i" /> is less than the item at <paramref name="j" /> otherwise, return <b><i>false</i></b></returns>
        private bool comp(IList<T> a, bool ascend, IComparer<T> comparer, int i, int j)
        {
            int compResult = comparer.Compare(a[i], a[j]);
            // Strict comparison, so equal items count as not in order and are never swapped by
            // compexch; descending simply flips the sign test.
            return (ascend ? compResult < 0 : compResult > 0);
        }


        /// <summary>
        /// Swaps two items in the collection
        /// </summary>
        /// <param name="a">The collection</param>
        /// <param name="i">first item index</param>
        /// <param name="j">second item index</param>
        private void swap(IList<T> a, int i, int j)
        {
            T temp = a[i];
            a[i] = a[j];
            a[j] = temp;
        }

        /// <summary>
        /// Does the comparison and then swaps them if "out of order"
        /// </summary>
        /// <param name="a">The collection</param>
        /// <param name="i">The index of the item in the collection</param>
        /// <param name="j">The index of the item in the collection</param>
        /// <param name="ascend"><b>true</b> if order is ascending</param>
        /// <param name="comparer">The comparer to compare the elements in the collection</param>
        private void compexch(IList<T> a, bool ascend, IComparer<T> comparer, int i, int j)
        {
            // Swaps when the item at i should come before the item at j, so callers pass the
            // higher index as i to move a smaller value leftwards.
            if((this.comp(a, ascend, comparer, i, j)))
            {
                this.swap(a, i, j);
            }
        }


        /// <summary>
        /// Runs selection sort;  Selection sort doesn't need any extra memory other than is needed for the collection, 
        /// so it doesn't call an intermediary method (which also doesn't set default direction).
        /// </summary>
        /// <param name="comparer">The item comparer</param>
        /// <remarks>Selection sorts in an ascending order</remarks>
        public void SelectionSort(IComparer<T> comparer)
        {
            // On an empty collection r is -1 and the loops never run; each index assignment on the
            // collection raises its own collection-changed event.
            this.selectionsort(this, true, 0, this.Count - 1, comparer);
        }


        /// <summary>
        /// Runs selection sort;  Selection sort doesn't need any extra memory other than is needed for the collection, 
        /// so it doesn't call an intermediary method (which also doesn't set default direction).
        /// </summary>
        /// <param name="ascend"><b>true</b> if the sort order should be ascending</param>
        /// <param name="comparer">The item comparer</param>
        public void SelectionSort(bool ascend, IComparer<T> comparer)
        {
            this.selectionsort(this, ascend, 0, this.Count - 1, comparer);
        }


        /// <summary>
        /// The algorithm for selection sort
        /// </summary>
        /// <param name="a">The item collection</param>
        /// <param name="ascend"><b>true</b> if order is ascending</param>
        /// <param name="l">The left index (usually starts at zero)</param>
        /// <param name="r">The right index (normally Count - 1)</param>
        /// <param name="comparer">The comparer to compare the elements in the collection</param>
        private void selectionsort(IList<T> a, bool ascend, int l, int r, IComparer<T> comparer)
        {
            // Each pass puts the extreme item of the unsorted tail at i; the outer loop stops
            // before r because the last item is left in place.
            for (int i = l; i < r; i++)
	        {
                int m = i;
                for (int j = m + 1; j <= r; j++)
	            {
                    if (this.comp(a, ascend, comparer, j, m))
                    {
                        m = j;
                    }
                }
                // Swaps even when m equals i, so each pass always writes to the collection and
                // raises notifications.
                this.swap(a, i, m);
            }
        }


        /// <summary>
        /// Sorts the incoming collection using the insertion sort algorithm
        /// </summary>
        /// <param name="comparer">The item comparer</param>
        public void InsertionSort(IComparer<T> comparer)
        {
            this.InsertionSort(true, comparer);
        }


        /// <summary>
        /// Sorts the incoming collection using the insertion sort algorithm
        /// </summary>
        /// <param name="ascend"><b>true</b> if the sort order should be ascending</param>
        /// <param name="comparer">The item comparer</param>
        public void InsertionSort(bool ascend, IComparer<T> comparer)
        {
            this.insertionsort(this, ascend, 0, this.Count - 1, comparer);
        }


        /// <summary>
        /// Algorithm for insertion sort.
        /// </summary>
        /// <param name="a">The item collection</param>
        /// <param name="ascend"><b>true</b> if order is ascending</param>
        /// <param name="l">The left index (usually starts at zero)</param>
        /// <param name="r">The right index (normally Count - 1)</param>
        /// <param name="comparer">The comparer to compare the elements in the collection</param>
        private void insertionsort(IList<T> a, bool ascend, int l, int r, IComparer<T> comparer)
        {
            // This backwards pass bubbles the extreme item of [l, r] down to index l, so it acts
            // as a sentinel and the inner while loop below can run without a j > l bound check.
            for (int i = r; i > l; i--)
	        {
		        compexch(a, ascend, comparer, i, i-1);
            }
            // Starts at l + 2 because the sentinel pass already leaves a[l] <= a[l + 1].
            for (int i = l+2; i <= r; i++)
            {
                int j = i;
                T item = a[i];
                int compResult = comparer.Compare(item, a[j - 1]);
                // Stops at the sentinel at a[l], so j never goes below l + 1 and a[j - 1] stays in
                // range.
                while (ascend ? compResult < 0 : compResult > 0)
                {
                    a[j] = a[j - 1];
                    j--;
                    // Compares against the new left neighbour; reads a[j - 1], which is still the
                    // value before the shift.
                    compResult = comparer.Compare(item, a[j - 1]);
                }
                a[j] = item;
            }
        }


        /// <summary>
        /// Sorts the incoming collection in ascending order using the merge sort algorihtm
        /// </summary>
        /// <param name="comparer">The item comparer</param>
        public void MergeSort(IComparer<T> comparer)
        {
            this.MergeSort(true, comparer);
        }


        /// <summary>
        /// Sorts the incoming collection using the merge sort algorihtm
        /// </summary>
        /// <param name="ascend"><b>true</b> if the sort order should be ascending</param>
        /// <param name="comparer">The item comparer</param>
        public void MergeSort(bool ascend, IComparer<T> comparer)
        {
            // Copying into a second buffer lets mergesort alternate which buffer is the
            // destination at each level instead of allocating temporary arrays per merge; the cost
            // is one array of Count items.
            T[] itemsClone = new T[this.Count];   // clone of items

            for (int i = 0; i < this.Count; i++)
            {
                itemsClone[i] = this[i];
            }
            // The final merge writes into the collection itself, so the observable collection ends
            // up holding the sorted order.
            this.mergesort(ascend, this, itemsClone, 0, this.Count - 1, comparer);
        }


        /// <summary>
        /// Algorithm for the merge sort
        /// </summary>
        /// <param name="ascend"><b>true</b> if order is ascending</param>
        /// <param name="dest">Destination collection</param>
        /// <param name="src">Source collection</param>
        /// <param name="l">The left index (usually starts at zero)</param>
        /// <param name="r">The right index (normally Count - 1)</param>
        /// <param name="comparer">The comparer to compare the elements in the collection</param>
        private void mergesort(bool ascend, IList<T> dest, IList<T> src, int l, int r, IComparer<T> comparer)
        {
            // Small ranges are sorted in place in dest, which is the buffer the caller at the
            // level above reads as its source.
            if (r - l <= CUTOFF)
            {
                this.insertionsort(dest, ascend, l, r, comparer);
            }
            else
            {
                // Example: l = 0, r = 20 gives m = 10, halves [0, 10] and [11, 20]. (r + l) only
                // overflows for ranges near int.MaxValue.
                int m = (r + l) / 2;
                // Source and destination are swapped on the recursive calls, so the halves are
                // sorted into src, which merge then reads and writes into dest.
                this.mergesort(ascend, src, dest, l, m, comparer);
                this.mergesort(ascend, src, dest, m + 1, r, comparer);
                merge(ascend, dest, src, l, m, r, comparer);
            }
        }


        /// <summary>
        /// Merges the <paramref name="src" /> collection into <paramref name="dest" /> after sorting
        /// </summary>
        /// <param name="ascend"><b>true</b> if order is ascending</param>
        /// <param name="dest">Destination collection</param>
        /// <param name="src">Source collection</param>
        /// <param name="l">The left index (usually starts at zero)</param>
        /// <param name="m">The middle index, usually/also the count of the collection/2</param>
        /// <param name="r">The right index (normally Count - 1)</param>
        /// <param name="comparer">The comparer to compare the elements in the collection</param>
        private void merge(bool ascend, IList<T> dest, IList<T> src, int l, int m, int r, IComparer<T> comparer)
        {
            // i walks the left run [l, m] and j the right run [m + 1, r] of src; both runs must
            // already be sorted.
            int i = l, j = m + 1;

            for (int k = l; k <= r; k++)
            {
                if (i > m) 
                {
                    dest[k] = src[j++];
                } 
                else if (j > r) 
                {
                    dest[k] = src[i++];
                } 
                else if (comp(src, ascend, comparer, j, i))
                {
                    dest[k] = src[j++];
                }
                else
                {
                    dest[k] = src[i++];
                }
            }
        }
    }


    /// <summary>
    /// IComparer for sorting schemas by name
    /// </summary>
    public class NumNameComparer : IComparer<UISchema>
    {
        /// <summary>
        /// Compare the names of the uischemas.
        /// </summary>
        /// <param name="x">First argument.</param>
        /// <param name="y">Second argument.</param>
        /// <returns>Return value of Compare of the names of the uischemas.</returns>
        public int Compare(UISchema x, UISchema y)
        {
            // Throws on null, so collections containing null schemas cannot be sorted with this
            // comparer.
            if (x == null || y == null)
            {
                throw new ArgumentNullException("Null argument passed to UISchema.Compare()");
            }
            // The name comparison is numeric-aware rather than plain ordinal.
            return EvriRoUtils.StringUtility.CompareNumericStrings(x.Name, y.Name, true);
        }

        /// <summary>
        /// NumNameComparer.
        /// </summary>
        /// <param name="x">First argument.</param>
        /// <param name="y">Second argument.</param>
        /// <returns>Return value of Compare of the names of the uischemas.</returns>
        public static int CompareSchemas(UISchema x, UISchema y)
        {
            return EvriRoUtils.StringUtility.CompareNumericStrings(x.Name, y.Name, true);
        }
    }
}
