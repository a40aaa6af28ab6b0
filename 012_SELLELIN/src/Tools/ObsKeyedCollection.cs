/*
 * Keyed collection that raises CollectionChanged after each insert, replace, remove or clear,
 * using the item and index the operation affected. Each event is raised only after the base
 * operation returns, so a base call that throws, such as one adding a duplicate key, raises
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SELLELIN.Tools
{
    [Serializable()]
    public abstract class ObsKeyedCollection<TKey, TItem> :
        KeyedCollection<TKey, TItem>, INotifyCollectionChanged
    {
        #region Events

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Protected

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add, item, index));
            }
        }

        protected override void SetItem(int index, TItem item)
        {
            // The original item is read before it is overwritten so that the Replace event can
            // carry both the new and the old item.
            TItem orig = this[index];
            base.SetItem(index, item);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Replace, item, orig, index));
            }
        }

        protected override void RemoveItem(int index)
        {
            // The item is captured before removal because the index no longer refers to it
            // afterwards.
            TItem item = this[index];
            base.RemoveItem(index);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Remove, item, index));
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (CollectionChanged != null)
            {
                // Clearing reports Reset with no items, so handlers must re-read the whole
                // collection.
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Reset));
            }
        }
        #endregion 
		
		#region Public

        public bool TryGetValue(TKey key, out TItem obj)
        {
        	// Contains and the indexer each look up the key. A missing key yields the default item
        	// and false instead of throwing.
        	if(Contains(key))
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
        #endregion 
    }
}
