/*
 * Keeps ConfigObject items in insertion order while indexing them by Name, and raises
 * collection-change notifications so bound views can follow edits. Every insert, replace, remove
 * and clear goes through an overridden protected hook. Each hook lets the base class update the
 * list and key lookup first, and only then raises CollectionChanged, so handlers see the new
 * state.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SELLELIN.valreNo.EditModel
{
    [Serializable]
    public class ObsConfigObjCollection<TItem> : KeyedCollection<string, TItem>, INotifyCollectionChanged where TItem : ConfigObject
    {
        /// <summary>
        /// The event's backing field is left out of serialization, so subscribers are not pulled
        /// into the serialized graph.
        /// </summary>
        [field: NonSerialized]
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override string GetKeyForItem(TItem item)
        {
            return item.Name;
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item as object, index));
            }
        }

        protected override void SetItem(int index, TItem item)
        {
            // The outgoing item is read before base.SetItem overwrites it, so the Replace
            // notification can report both the old and the new item.
            TItem orig = this[index];
            base.SetItem(index, item);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item as object, orig as object, index));
            }
        }

        protected override void RemoveItem(int index)
        {
            TItem obj = this[index];
            base.RemoveItem(index);
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, obj as object, index));
            }
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            if (CollectionChanged != null)
            {
                // A Reset notification carries no items, so handlers must rescan the whole
                // collection.
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool TryGetValue(string key, out TItem obj)
        {
            if (Contains(key))
            {
                obj = this[key];
                return true;
            }
            else
            {
                obj = null;
                return false;
            }
        }
    }
}
