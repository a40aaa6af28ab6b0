/*
 * A list of reference items that grows on demand. Writing or inserting past the end pads the gap
 * with nulls, and reading past the end returns null instead of throwing. Clean trims trailing
 * nulls; Length and the interface Count call it before counting, while NumItems counts non-null
 * entries without trimming. The backing list is created on first access.
 */
using System.Collections.Generic;
using System.Linq;


namespace SELLELIN.Tools
{
  public class ExpandableCollection<T> : IList<T> where T : class
  {
    private List<T> m_list;
    private List<T> _List { get { return m_list != null ? m_list : m_list = new List<T>(); } }
    private IList<T> AsIList { get { return _List; } }
    private System.Collections.IEnumerable AsIEnumerable { get { return _List as System.Collections.IEnumerable; } }


    private void Clean()
    {
      // Drops every null after the last non-null item. For example, [a, null, b, null, null]
      // becomes [a, null, b], and an all-null list is cleared.
      int lastIndex = _List.FindLastIndex(item => item != null);
      if (lastIndex >= 0)
      {
        ++lastIndex;
        while (lastIndex < _List.Count)
          _List.RemoveAt(lastIndex);
      }
      else
        _List.Clear();
    }


    public int NumItems
    {
      // For [a, null, b], this gives 2 while Length gives 3.
      get { return _List.Count(item => item != null); }
    }


    public int Length
    {
      get 
      {
        Clean();
        return _List.Count;
      }
    }


    public int IndexOf(T item)
    {
      return _List.IndexOf(item);
    }

    void IList<T>.Insert(int index, T item)
    {
      // Inserting at 3 into [a] pads to [a, null, null] and then gives [a, null, null, x].
      while (index > _List.Count)
        _List.Add(null);

      _List.Insert(index, item);
    }

    void IList<T>.RemoveAt(int index)
    {
      if (index >= _List.Count)
        return;

      _List.RemoveAt(index);
      Clean();
    }

    public T this[int index]
    {
      get
      {
        if (index >= _List.Count)
          return null;
        
        return _List[index];
      }
      set
      {
        // Setting index 4 on a two-item list adds nulls at 2, 3 and 4 before assigning. Assigning
        // null then trims, so clearing the last slot shortens the list.
        while (index >= _List.Count)
          _List.Add(null);

        _List[index] = value;

        if (value == null)
          Clean();
      }
    }

    void ICollection<T>.Add(T item)
    {
      // Trimming first places the new item right after the last non-null entry, not after leftover
      // nulls.
      Clean();
      _List.Add(item);
    }

    public void Clear()
    {
      _List.Clear();
    }

    public bool Contains(T item)
    {
      return _List.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      _List.CopyTo(array, arrayIndex);
    }

    int ICollection<T>.Count
    {
      get { return Length; }
    }

    public bool IsReadOnly
    {
      get { return AsIList.IsReadOnly; }
    }

    public bool Remove(T item)
    {
      return _List.Remove(item);
    }

    public IEnumerator<T> GetEnumerator()
    {
      return _List.GetEnumerator() as IEnumerator<T>;
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return AsIEnumerable.GetEnumerator();
    }
  }
}
