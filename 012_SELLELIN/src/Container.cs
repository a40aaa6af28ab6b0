using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace SELLELIN
{
	/// <summary>
	/// Represents a queue that provides notification when items get added or
	/// removed.
	/// </summary>
	/// <typeparam name="Obj">Object type.</typeparam>
	public class ObservableQueue<Obj>
	: ISimpleCollection<Obj>
	, INotifyCollectionChanged
	{
		/// <summary>
		/// Occurs when an item is added or removed from the collection.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;
		/// <summary>
		/// Underlying generic queue.
		/// </summary>
		private readonly Queue<Obj> m_container = new Queue<Obj>();

		/// <summary>
		/// Constructs an empty queue.
		/// </summary>
		public ObservableQueue() { }
		/// <summary>
		/// Constructs a queue with a specified list of items.
		/// </summary>
		/// <param name="items">List of items to fill queue with.</param>
		public ObservableQueue(IEnumerable<Obj> items)
		{
			// Items are enqueued in enumeration order, so the first item of the sequence is the
			// first one popped.
			foreach (var obj in items)
				m_container.Enqueue(obj);
			// Nothing can have subscribed yet inside the constructor, so this Reset never reaches
			// a handler.
			Notify(
			  new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Enqueues an item.
		/// </summary>
		/// <param name="item">Item to be added.</param>
		public void Push(Obj item)
		{
			m_container.Enqueue(item);
			// The notification is raised after the enqueue, so handlers already see the new item
			// in the queue.
			Notify(
			  new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Add,
				item));
		}
		/// <summary>
		/// Dequeues an item, should only be called when Size is greator
		/// than 0.
		/// </summary>
		/// <returns>Returns the item dequeued.</returns>
		public Obj Pop()
		{
			// Dequeue throws on an empty queue before any notification is raised, so handlers
			// never see a failed pop.
			var returnItem = m_container.Dequeue();
			Notify(new NotifyCollectionChangedEventArgs(
			  NotifyCollectionChangedAction.Remove,
			  returnItem));
			return returnItem;
		}
		/// <summary>
		/// Returns the next item in the queue, should only be called when
		/// Size is greator than 0.
		/// </summary>
		/// <returns>Returns the next item in the queue.</returns>
		public Obj Peek() { return m_container.Peek(); }
		/// <summary>
		/// Returns the size of the queue.
		/// </summary>
		public int Size { get { return m_container.Count; } }
		/// <summary>
		/// Clears all items in the queue.
		/// </summary>
		public void Clear()
		{
			m_container.Clear();
			// Reset carries no item list, so listeners must re-read the whole queue rather than
			// expect removed items.
			Notify(
			  new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Returns an enumerator for enumerating the queue.
		/// </summary>
		/// <returns>Queue enumerator.</returns>
		public IEnumerator<Obj> GetEnumerator()
		{ return m_container.GetEnumerator(); }
		/// <summary>
		/// The non-generic enumerator shares the underlying queue order, front to back.
		/// </summary>
		System.Collections.IEnumerator
		  System.Collections.IEnumerable.GetEnumerator()
		{ return m_container.GetEnumerator(); }
		private void Notify(NotifyCollectionChangedEventArgs args)
		{
			// Copying the event to a local first would avoid a race if handlers unsubscribe from
			// another thread.
			if (CollectionChanged != null)
				CollectionChanged(this, args);
		}
	}
	/// <summary>
	/// Sorted dictionary mapping each key to a list of values, with helpers that add and remove
	/// single values.
	/// </summary>
	public class SortedListDictionary<Key, Value>
	: SortedDictionary<Key, IList<Value>>
	{
		public SortedListDictionary() : base() { }
		public SortedListDictionary(IComparer<Key> comparer)
		: base(comparer)
		{ }
		public SortedListDictionary(
		  IDictionary<Key, IList<Value>> dictionary)
		: base(dictionary)
		{ }
		public SortedListDictionary(
		  IDictionary<Key, IList<Value>> dictionary,
		  IComparer<Key> comparer)
		: base(dictionary, comparer)
		{ }

		/// <summary>
		/// Duplicate values under one key are kept, because the list is appended to without
		/// checking.
		/// </summary>
		public void AddItem(Key key, Value item)
		{
			IList<Value> items;

			if (this.TryGetValue(key, out items))
			{
				items.Add(item);
			}

			else
			{
				items = new List<Value>();
				items.Add(item);
				this.Add(key, items);
			}
		}

		public void RemoveItem(Key key, Value item)
		{
			IList<Value> items;

			if (this.TryGetValue(key, out items))
			{
				// Only the first equal occurrence is removed, and a key whose list empties is
				// dropped so no key maps to an empty list.
				items.Remove(item);

				if (!items.Any())
					this.Remove(key);
			}
		}

		public Boolean ContainsItem(Key key, Value item)
		{
			IList<Value> items;

			if (this.TryGetValue(key, out items))
			{
				return items.Contains(item);
			}

			return false;
		}

		public IEnumerable<Value> Items
		{
			get
			{
				// Values are flattened in key order, and within a key in insertion order.
				return this.Values.SelectMany(list => list, (list, item) => item);
			}
		}

		public int ItemCount
		{
			// Counting walks every list each time, so the cost grows with the total number of
			// values.
			get { return Items.Count(); }
		}

		public IEnumerable<Value> GetItems(Key key)
		{
			IList<Value> items;

			if (this.TryGetValue(key, out items))
			{
				return items;
			}

			// Returns null rather than an empty sequence for an absent key, so callers must check
			// before enumerating.
			return null;
		}

	}
}
