using System;
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
	/// <summary>
	/// Dictionary mapping each key to a list of values, with helpers that add and remove single
	/// values (the unsorted form of SortedListDictionary).
	/// </summary>
	public class ListDictionary<Key, Value>
	: Dictionary<Key, List<Value>>
	{
		public ListDictionary() : base() { }

		public void AddItem(Key key, Value item)
		{
			List<Value> items;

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
			List<Value> items;

			if (this.TryGetValue(key, out items))
			{
				items.Remove(item);

				if (!items.Any())
					this.Remove(key);
			}
		}

		public Boolean ContainsItem(Key key, Value item)
		{
			List<Value> items;

			if (this.TryGetValue(key, out items))
			{
				return items.Contains(item);
			}

			return false;
		}

		public bool TryGetValue(Key key, out IList<Value> items)
		{
			List<Value> list;
			bool found = this.TryGetValue(key, out list);
			items = list;
			return found;
		}

		/// <summary>
		/// Runs the action on each value under the key (nothing for an absent key).
		/// </summary>
		public void Each(Key key, Action<Value> action)
		{
			List<Value> items;

			if (this.TryGetValue(key, out items))
			{
				foreach (Value item in items.ToList())
				{
					action(item);
				}
			}
		}

		/// <summary>
		/// All values, key by key (a new list).
		/// </summary>
		public IList<Value> Items
		{
			get
			{
				return this.Values.SelectMany(list => list, (list, item) => item).ToList();
			}
		}
	}
}
