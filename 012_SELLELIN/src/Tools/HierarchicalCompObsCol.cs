/*
 * Keeps a flat set of child collections that mirrors an observed base list. For each base item,
 * the property named by the path is read by reflection, and every value that implements
 * INotifyCollectionChanged is held in Collections in base-list order. Items without such a value
 * take no slot. Setting either BaseList or Path rebuilds the whole set. After that,
 * BaseListChanged keeps it current: a Reset rebuilds, and other changes remove the old items'
 * children and insert the new ones at computed slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Collections;
using System.Reflection;

namespace SELLELIN.Tools
{
	public class HierarchicalCompObsCol<T> : CompositeObsCollection<T>
	{
		private INotifyCollectionChanged m_base;
		private string m_path;

		#region Construction

		public HierarchicalCompObsCol()
		{
		}

		public HierarchicalCompObsCol(string path)
		{
			m_path = path;
		}

		#endregion

		#region Properties

		public string Path
		{
			set
			{
				if (value != m_path)
				{
					m_path = value;
					UpdateLists();
				}
			}
			get
			{
				return m_path;
			}
		}

		public INotifyCollectionChanged BaseList
		{ 
			set
			{
				if (value != m_base)
				{
					if (m_base != null)
					{
						// The handler leaves the old list before the rebuild and joins the new one
						// after it, so the rebuild never reacts to the old list's events.
						m_base.CollectionChanged -= BaseListChanged;
					}
					m_base = value;
					UpdateLists();
					if (m_base != null)
					{
						m_base.CollectionChanged += BaseListChanged;
					}
				}
			}
			get
			{
				return m_base;
			}
		}

		#endregion

		#region Private

		private void BaseListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				UpdateLists();
				return;
			}

			if (e.OldItems != null)
			{
				foreach (var i in e.OldItems)
				{
					RemoveList(i);
				}
			}

			if (e.NewItems != null)
			{
				// The slot counts only the base items before the insertion point that give a
				// child. For example, with base [a(list), b(none), c(list)] and a new item at
				// index 3, the slot is 2.
				int index = SlotIndex(e.NewStartingIndex);
				foreach (var i in e.NewItems)
				{
					if (InsertList(index, i))
					{
						// The slot advances only when an item added a child, so items without one
						// leave no gap.
						index++;
					}
				}
			}
		}

		private int SlotIndex(int baseIndex)
		{
			var items = m_base as IEnumerable;
			if (items == null || baseIndex < 0)
			{
				// A negative index, such as the -1 an event gives when it has no position, is
				// passed on unchanged.
				return baseIndex;
			}
			int slot = 0;
			int seen = 0;
			foreach (var item in items)
			{
				// Counting stops at baseIndex, so items already placed at or after it by this
				// event are excluded.
				if (seen++ >= baseIndex)
				{
					break;
				}
				if (GetList(item) != null)
				{
					slot++;
				}
			}
			return slot;
		}

		private void UpdateLists()
		{
			Collections.Clear();
			if (m_base is IEnumerable)
			{
				var items = m_base as IEnumerable;
				foreach (var item in items)
				{
					AddList(item);
				}
			}
		}

		private bool AddList(object obj)
		{
			INotifyCollectionChanged child = GetList(obj);
			if (child != null)
			{
				Collections.Add(child);
				return true;
			}
			return false;
		}

		private bool InsertList(int index, object obj)
		{
			INotifyCollectionChanged child = GetList(obj);
			if (child != null)
			{
				// An index past the end appends the child instead of inserting it.
				if (index > Collections.Count)
				{
					Collections.Add(child);
				}
				else
				{
					Collections.Insert(index, child);
				}
				return true;
			}
			return false;
		}

		private void RemoveList(object obj)
		{
			// The property is read again at removal time, so the child removed is whatever the
			// item gives now.
			var child = GetList(obj);
			if (child != null)
			{
				Collections.Remove(child);
			}
		}

		private INotifyCollectionChanged GetList(object obj)
		{
			// The result is null when the path is null, the property is missing, it has no public
			// getter, or its value does not implement INotifyCollectionChanged.
			PropertyInfo info = m_path == null ? null : obj.GetType().GetProperty(m_path); 
			if (info != null)
			{
				var method = info.GetGetMethod();
				if (method != null)
				{
					return method.Invoke(obj, null) as INotifyCollectionChanged;
				}
			}
			return null;
		}

		#endregion
	}
}
