using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace SELLELIN.Tools
{
	/// <summary>
	/// Observable concatenation of several observable collections: enumerates the items of every
	/// collection in Collections in order, and announces a reset whenever Collections or any of the
	/// collections in it changes.
	/// </summary>
	public class CompositeObsCollection<T> : IEnumerable<T>, INotifyCollectionChanged
	{
		private readonly ObservableCollection<INotifyCollectionChanged> m_collections = new ObservableCollection<INotifyCollectionChanged>();
		private readonly List<INotifyCollectionChanged> m_watched = new List<INotifyCollectionChanged>();

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public CompositeObsCollection()
		{
			m_collections.CollectionChanged += CollectionsChanged;
		}

		/// <summary>
		/// The collections joined, in order.
		/// </summary>
		public ObservableCollection<INotifyCollectionChanged> Collections
		{
			get { return m_collections; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			// A snapshot, so a change raised while enumerating does not break the enumeration.
			return m_collections.OfType<IEnumerable>().SelectMany(c => c.Cast<T>()).ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private void CollectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			foreach (var col in m_watched)
			{
				col.CollectionChanged -= ChildChanged;
			}
			m_watched.Clear();
			foreach (var col in m_collections)
			{
				col.CollectionChanged += ChildChanged;
				m_watched.Add(col);
			}
			OnReset();
		}

		private void ChildChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnReset();
		}

		private void OnReset()
		{
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
