/*
 * Lets a column show its items as views in batches of bounded size. Callers queue view models in
 * ItemsToRealize and call RealizeItems again while it returns false. Each pass builds a view,
 * gives it an ID from the IDManager, stores the view under that ID in RealizedItems and sets the
 * ID on the view model. Views queued in ItemsToVirtualize are released the same way by
 * VirtualizeItems. Releasing a view removes it from RealizedItems, clears the view model's ID and
 * hands the ID back to the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.Tools;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    /// <summary>
    /// ViewType needs a parameterless constructor because Load builds each view with new().
    /// </summary>
    public class ColumnView<ViewType, ViewModelType>
        where ViewType: FrameworkElement, IMapItemView, new()
        where ViewModelType: MapItemViewModel
    {
        /// <summary>
        /// Most view models that one RealizeItems call handles through the batched branch; a queue
        /// of this size or less is realized all at once.
        /// </summary>
        public const int MAX_REALIZE_ITEMS = 8;
        /// <summary>
        /// Limit for one VirtualizeItems call, used the same way as MAX_REALIZE_ITEMS.
        /// </summary>
        public const int MAX_VIRTUALIZE_ITEMS = 5;
        /// <summary>
        /// IDs for realized views are drawn from this manager and handed back to it on unload.
        /// </summary>
        private IDManager m_manager;
        private HashSet<ViewModelType> m_realize;
        private UniqueDictionary<ViewID, ViewType> m_realized;
        private UniqueDictionary<ViewID, ViewType> m_virtualize;
        private MapColumn m_col;

        #region Ctor

        public ColumnView()
        {
            m_manager = new IDManager();
        }

        /// <summary>
        /// Passing one manager to several ColumnView instances makes them draw IDs from the same
        /// pool.
        /// </summary>
        public ColumnView(IDManager manager)
        {
            m_manager = manager;
        }
        #endregion Ctor

        public MapColumn Column
        {
            get
            {
                return m_col;
            }
            // A column that fails CheckColumnConstraints is dropped without any error, and the
            // previous column stays.
            set
            {
                if (CheckColumnConstraints(value))
                {
                    m_col = value;
                }
            }
        }

        public virtual bool CheckColumnConstraints(MapColumn col)
        {
            return true;
        }

        public ICollection<ViewModelType> ItemsToRealize
        {
            get
            {
                if (m_realize == null)
                {
                    m_realize = new HashSet<ViewModelType>();
                }
                return m_realize;
            }
        }

        public IDictionary<ViewID, ViewType> RealizedItems
        {
            get
            {
                if (m_realized == null)
                {
                    m_realized = new UniqueDictionary<ViewID, ViewType>();
                }
                return m_realized;
            }
        }

        public IDictionary<ViewID, ViewType> ItemsToVirtualize
        {
            get
            {
                if (m_virtualize == null)
                {
                    m_virtualize = new UniqueDictionary<ViewID, ViewType>();
                }
                return m_virtualize;
            }
        }

        /// <summary>
        /// Returns true once the queue has been emptied in this call. It returns false when more
        /// than MAX_VIRTUALIZE_ITEMS were queued, and the caller should call again. Each batched
        /// step takes the first entry, unloads it and removes it.
        /// </summary>
        public bool VirtualizeItems(Action<ViewType> unload)
        {
            //if we are under out collection size for intermission
            if (ItemsToVirtualize.Count <= MAX_VIRTUALIZE_ITEMS)
            {
                //remove all the elements in one go
                ItemsToVirtualize.ForEach(item => Unload(item.Key, item.Value, unload));
                //clear the dictionary, we done
                ItemsToVirtualize.Clear();
                return true;
            }
            else
            {
                //remove N of them
                IEnumerableUtility.DoNTimes(MAX_VIRTUALIZE_ITEMS, () =>
                {
                    var kvp = ItemsToVirtualize.First();
                    Unload(kvp.Key, kvp.Value, unload);
                    ItemsToVirtualize.Remove(kvp.Key);
                });
                return false;
            }
        }

        /// <summary>
        /// The entry leaves RealizedItems before its ID goes back to the manager, so a reissued ID
        /// never still keys an old view. The callback runs last.
        /// </summary>
        private void Unload(ViewID id, ViewType view, Action<ViewType> unloadCallback)
        {
            RealizedItems.Remove(id);
            view.ItemViewModel.View = null;
            m_manager.ReturnID(id);
            if (unloadCallback!=null)
            {
                unloadCallback(view);
            }
        }

        /// <summary>
        /// With 12 view models queued, the count check (12 &gt; 8) sends the call to the batched
        /// branch and it returns false. Once 8 or fewer are left, they are all loaded in one pass,
        /// the set is cleared and true is returned.
        /// </summary>
        public bool RealizeItems(Action<ViewType> load)
        {
            //if we are under out collection size for intermission
            if (ItemsToRealize.Count <= MAX_REALIZE_ITEMS)
            {
                //create all the elements in one loop
                ItemsToRealize.ForEach(item => Load(item, load));
                //clear the set, we done
                ItemsToRealize.Clear();
                return true;
            }
            else
            {
                //create N of them
                IEnumerableUtility.DoNTimes(MAX_REALIZE_ITEMS, () =>
                    {
                        ViewModelType item = ItemsToRealize.First();
                        Load(item, load);
                        ItemsToRealize.Remove(item);
                    });
                return false;
            }
        }

        /// <summary>
        /// The load callback sees the view after DataContext is set but before the ID is assigned
        /// and the view is stored in RealizedItems.
        /// </summary>
        private void Load(ViewModelType item, Action<ViewType> load)
        {
            //create the view and bind to it
            ViewType view = new ViewType();
            view.DataContext = item;
            if (load!=null)
            {
                load(view);
            }
            item.View = m_manager.GetID();
            RealizedItems.Add(item.View, view);
        }
    }

    public class ConnectionColumnView : ColumnView<MapEntryView, MapEntryViewModel>
    {
        /// <summary>
        /// Only CONNECTION columns are accepted, so the Column setter ignores any other type.
        /// </summary>
        public override bool CheckColumnConstraints(MapColumn col)
        {
            return col.Type == MapColumn.ColumnType.CONNECTION;
        }
    }
}
