/*
 * A collection of EventEntry objects keyed by Id that raises CollectionChanged after each insert,
 * replace, remove or clear, so bound views can follow the list. Each notification fires only after
 * the base change succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace SELLELIN.valreNo.EditModel
{
	public class ObsEventCollection : KeyedCollection<int, EventEntry>, INotifyCollectionChanged
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		protected override int GetKeyForItem(EventEntry attnEvent)
		{
			return attnEvent.Id;
		}

		protected override void InsertItem(int index, EventEntry item)
		{
			// KeyedCollection rejects a second entry with the same Id by throwing
			// ArgumentException, and in that case no Add notification is sent.
			base.InsertItem(index, item);
			Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
		}

		protected override void SetItem(int index, EventEntry item)
		{
			EventEntry oldItem = this[index];
			base.SetItem(index, item);
			Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
		}

		protected override void RemoveItem(int index)
		{
			// ElementAt reads by position; because the key type is int, the indexer would look up
			// by Id instead.
			EventEntry item = this.ElementAt(index);
			base.RemoveItem(index);
			Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			// A Reset notification carries no item list, so listeners must reread the whole
			// collection.
			Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private void Notify(NotifyCollectionChangedEventArgs args)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, args);
		}
	}
}
