/*
 * Keeps ProjectStatus items unique by ProjectName and raises CollectionChanged after each insert,
 * replace, remove or clear by overriding the four KeyedCollection hooks. Bound views therefore see
 * every change made through Add, the indexer setter, Remove or Clear. Each event fires only after
 * the base call has succeeded.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using SELLELIN.valreNo.EditModel.Schemas;


namespace SELLELIN.valreNo.EditModel {
    /// <summary>
    /// Observable Project Status
    /// </summary>
    [System.Serializable]
    public class ObsProjStatusCollection : KeyedCollection<string, ProjectStatus>,
                        System.Collections.Specialized.INotifyCollectionChanged {

        /// <summary>
        /// The field: target applies NonSerialized to the event's backing field, so subscribers are
        /// not pulled into serialization.
        /// </summary>
        [field: System.NonSerialized]
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler
            CollectionChanged;

        /// <summary>
        /// A second item with an existing ProjectName makes KeyedCollection throw on insert, and
        /// renaming a stored item's ProjectName leaves it filed under its old key.
        /// </summary>
        protected override string GetKeyForItem(ProjectStatus item) {
            return item.ProjectName;
        }

        protected override void InsertItem(int index, ProjectStatus item) {
            base.InsertItem(index, item);
            if (CollectionChanged != null) {
                CollectionChanged(this, new System.Collections.Specialized.
                                NotifyCollectionChangedEventArgs(
                                    System.Collections.Specialized.
                                    NotifyCollectionChangedAction.Add, item, index));
            }
        }


        protected override void SetItem(int index, ProjectStatus item) {
            // Read before the base call replaces it, so the Replace event can carry both the new
            // and the old item.
            ProjectStatus oldValue = this[index];
            base.SetItem(index, item);
            if (CollectionChanged != null) {
                CollectionChanged(this, new System.Collections.Specialized.
                                NotifyCollectionChangedEventArgs(
                                    System.Collections.Specialized.
                                    NotifyCollectionChangedAction.Replace,
                                    item, oldValue, index));
            }
        }


        protected override void RemoveItem(int index) {
            ProjectStatus oldValue = this[index];
            base.RemoveItem(index);
            if (CollectionChanged != null) {
                CollectionChanged(this, new System.Collections.Specialized.
                                NotifyCollectionChangedEventArgs(
                                    System.Collections.Specialized.
                                    NotifyCollectionChangedAction.Remove,
                                    oldValue, index));
            }
        }


        /// <summary>
        /// Reset carries no items, so listeners must re-read the whole collection.
        /// </summary>
        protected override void ClearItems() {
            base.ClearItems();
            if (CollectionChanged != null) {
                CollectionChanged(this, new System.Collections.Specialized.
                                NotifyCollectionChangedEventArgs(
                                    System.Collections.Specialized.
                                    NotifyCollectionChangedAction.Reset));
            }
        }


        /// <summary>
        /// Returns false and null for an unknown key instead of the exception the string indexer
        /// throws.
        /// </summary>
        public bool TryGetValue(string key, out ProjectStatus obj) {
            if (this.Contains(key)) {
                obj = this[key];
                return true;
            }
            else {
                obj = null;
                return false;
            }
        }
    }
}
