/*
 * Keys ConfigObjects by Name in a KeyedCollection and raises CollectionChanged after each insert,
 * replace, remove or clear, so observers can follow changes. Replace and remove capture the
 * affected item before calling the base method, then report it with its index; clearing reports a
 * Reset carrying no items. TryGetValue adds a dictionary-style lookup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.CommBase
{
    [Serializable]
	public class ObsConfigObjCollection<TItem>: KeyedCollection<string, TItem>, INotifyCollectionChanged where TItem : ConfigObject
	{
		/// <summary>
		/// The event's backing field is excluded from serialization, so subscribers are not
		/// serialized with the collection.
		/// </summary>
		[field: NonSerialized]
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// The name becomes the key at insertion, so adding a second item with an existing name
		/// makes KeyedCollection throw ArgumentException.
		/// </summary>
		protected override string GetKeyForItem(TItem item)
		{
			return item.Name;
		}

		protected override void InsertItem(int index, TItem item)
		{
			base.InsertItem(index, item);
			if (CollectionChanged != null)
			{
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
			}
		}

		protected override void SetItem(int index, TItem item)
		{
			TItem oldItem = this[index];
			base.SetItem(index, item);
			if (CollectionChanged != null)
			{
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
			}
		}

		protected override void RemoveItem(int index)
		{
			TItem oldItem = this[index];
			base.RemoveItem(index);
			if (CollectionChanged != null)
			{
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem, index));
			}
		}

		protected override void ClearItems()
		{
			IList<TItem> oldItems = this.Items;
			base.ClearItems();
			if (CollectionChanged != null)
			{
				CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		/// <summary>
		/// An absent key yields false and the default value, null for this reference-type
		/// constraint.
		/// </summary>
		public bool TryGetValue(string key, out TItem obj)
		{
			if (Contains(key))
			{
				obj = this[key];
				return true;
			}
			else
			{
				obj = default(TItem);
				return false;
			}
		}
	}
}
