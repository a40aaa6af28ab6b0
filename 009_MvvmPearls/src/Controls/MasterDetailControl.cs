/*
 * Shows a list of items in a templated Selector and the detail of the selected one in a
 * ContentPresenter. Each entry of Items is wrapped in a MasterDetail, and these wrappers become
 * the control's logical children. The wrappers are kept in m_items in the same order as Items and
 * as the selector's own Items. Changes to Items arrive through CollectionChanged and are mirrored
 * onto the wrappers and the selector. Selection flows both ways between SelectedIndex,
 * SelectedItem and the selector, whose SelectionChanged puts the chosen wrapper's Detail into the
 * presenter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MvvmPearls.Controls
{
    /// <summary>
    /// Elements written inside the control in XAML go into Items. Both named parts are optional,
    /// since every use of them checks for null.
    /// </summary>
    [ContentProperty("Items")]
    [TemplatePart(Name = "PART_MasterSelector", Type = typeof(Selector))]
    [TemplatePart(Name = "PART_DetailPresenter", Type = typeof(ContentPresenter))]
    public class MasterDetailControl : Control
    {
        /// <summary>
        /// Backing store for m_items, created on first access.
        /// </summary>
        private List<MasterDetail> __private__items;
        /// <summary>
        /// These hold the template parts and stay null until OnApplyTemplate finds them, so each
        /// callback that forwards a value checks them first.
        /// </summary>
        private Selector m_selector;
        private ContentPresenter m_content;

        public DataTemplate DetailTemplate
        {
            get { return (DataTemplate)GetValue(DetailTemplateProperty); }
            set { SetValue(DetailTemplateProperty, value); }
        }
        public static readonly DependencyProperty DetailTemplateProperty =
            DependencyProperty.Register("DetailTemplate",
                typeof(DataTemplate), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnDetailTemplateChanged));
        /// <summary>
        /// Forwards the template to the presenter only if the template has been applied; otherwise
        /// OnApplyTemplate copies it later, so the order of setting this and applying the template
        /// does not matter.
        /// </summary>
        private static void OnDetailTemplateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (mdc.m_content != null)
            {
                mdc.m_content.ContentTemplate = mdc.DetailTemplate;
            }
        }

        public DataTemplateSelector DetailTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(DetailTemplateSelectorProperty); }
            set { SetValue(DetailTemplateSelectorProperty, value); }
        }
        public static readonly DependencyProperty DetailTemplateSelectorProperty =
            DependencyProperty.Register("DetailTemplateSelector",
                typeof(DataTemplateSelector), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnDetailTemplateSelectorChanged));
        private static void OnDetailTemplateSelectorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (mdc.m_content != null)
            {
                mdc.m_content.ContentTemplateSelector = mdc.DetailTemplateSelector;
            }
        }

        public string DetailStringFormat
        {
            get { return (string)GetValue(DetailStringFormatProperty); }
            set { SetValue(DetailStringFormatProperty, value); }
        }
        public static readonly DependencyProperty DetailStringFormatProperty =
            DependencyProperty.Register("DetailStringFormat",
                typeof(String), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnDetailStringFormatChanged));
        private static void OnDetailStringFormatChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (mdc.m_content != null)
            {
                mdc.m_content.ContentStringFormat = mdc.DetailStringFormat;
            }
        }

        public DataTemplate MasterTemplate
        {
            get { return (DataTemplate)GetValue(MasterTemplateProperty); }
            set { SetValue(MasterTemplateProperty, value); }
        }
        public static readonly DependencyProperty MasterTemplateProperty =
            DependencyProperty.Register("MasterTemplate",
                typeof(DataTemplate), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnMasterTemplateChanged));
        /// <summary>
        /// Same forwarding as the detail callbacks, but to the master selector.
        /// </summary>
        private static void OnMasterTemplateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (mdc.m_selector != null)
            {
                mdc.m_selector.ItemTemplate = mdc.MasterTemplate;
            }
        }

        public DataTemplateSelector MasterTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(MasterTemplateSelectorProperty); }
            set { SetValue(MasterTemplateSelectorProperty, value); }
        }
        public static readonly DependencyProperty MasterTemplateSelectorProperty =
            DependencyProperty.Register("MasterTemplateSelector",
                typeof(DataTemplateSelector), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnMasterTemplateSelectorChanged));
        private static void OnMasterTemplateSelectorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (mdc.m_selector != null)
            {
                mdc.m_selector.ItemTemplateSelector = mdc.MasterTemplateSelector;
            }
        }

        public String MasterStringFormat
        {
            get { return (String)GetValue(MasterStringFormatProperty); }
            set { SetValue(MasterStringFormatProperty, value); }
        }
        public static readonly DependencyProperty MasterStringFormatProperty =
            DependencyProperty.Register("MasterStringFormat",
                typeof(string), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnMasterStringFormatChanged));
        private static void OnMasterStringFormatChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (mdc.m_selector != null)
            {
                mdc.m_selector.ItemStringFormat = mdc.MasterStringFormat;
            }
        }

        [Category("Common Properties")]
        [Bindable(true)]
        public Int32 SelectedIndex
        {
            get { return (Int32)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex",
                typeof(Int32), typeof(MasterDetailControl),
                new UIPropertyMetadata(-1, OnSelectedIndexChanged, CoerceSelectedIndex));
        /// <summary>
        /// Keeps SelectedItem in step. An index in range picks Items[index] and a negative index
        /// clears it. An index at or past Items.Count leaves SelectedItem unchanged, so AddItem or
        /// InsertItem can resolve it once enough items exist.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if ((mdc.SelectedIndex >= 0) && (mdc.SelectedIndex < mdc.Items.Count))
            {
                // This runs OnSelectedItemChanged, which sets SelectedIndex to IndexOf of the
                // item; an equal value raises no further change, so the round trip stops. With
                // duplicate entries IndexOf gives the first copy, so the index moves there, e.g.
                // Items [a, a] with index 1 ends at 0.
                mdc.SelectedItem = mdc.Items[mdc.SelectedIndex];
            }
            else if (mdc.SelectedIndex < 0)
            {
                mdc.SelectedItem = null;
            }

            if (mdc.m_selector != null)
            {
                // Pushing the index to the selector raises its SelectionChanged when its selection
                // actually changes.
                mdc.m_selector.SelectedIndex = mdc.SelectedIndex;
            }
        }
        /// <summary>
        /// Every negative index becomes -1 (e.g. -5 gives -1), and a value that is not an Int32
        /// also gives -1; indexes past the end are kept.
        /// </summary>
        private static object CoerceSelectedIndex(DependencyObject obj, object value)
        {
            if (value is Int32)
            {
                Int32 index = (Int32)value;
                if (index < 0)
                {
                    index = -1;
                }
                return index;
            }
            return -1;
        }

        [Category("Common Properties")]
        [Bindable(true)]
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
                typeof(Object), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnSelectedItemChanged, CoerceSelectedItem));
        /// <summary>
        /// Only a non-null item updates SelectedIndex; clearing the item leaves the index as it
        /// was.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (mdc.SelectedItem != null)
            {
                mdc.SelectedIndex = mdc.Items.IndexOf(mdc.SelectedItem);
            }
        }
        /// <summary>
        /// A value not contained in Items is turned into null, so at the moment it is set
        /// SelectedItem is either null or an entry of Items.
        /// </summary>
        private static object CoerceSelectedItem(DependencyObject obj, object value)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            if (!mdc.Items.Contains(value))
            {
                return null;
            }
            return value;
        }

        public IList Items
        {
            get { return (IList)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items",
                typeof(IList), typeof(MasterDetailControl),
                new UIPropertyMetadata(null, OnItemsChanged, CoerceItems));
        /// <summary>
        /// Hooks the new collection's change events and rebuilds the wrappers. The previous
        /// collection is unhooked here.
        /// </summary>
        private static void OnItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MasterDetailControl mdc = obj as MasterDetailControl;
            INotifyCollectionChanged oldCol = args.OldValue as INotifyCollectionChanged;
            if (oldCol != null)
            {
                oldCol.CollectionChanged -= mdc.OnItemsCollectionChanged;
            }
            INotifyCollectionChanged col = mdc.Items as INotifyCollectionChanged;
            if (col != null)
            {
                // Removing before adding keeps a collection that is already hooked, as by
                // CoerceItems, from being subscribed twice.
                col.CollectionChanged -= mdc.OnItemsCollectionChanged;
                col.CollectionChanged += mdc.OnItemsCollectionChanged;
            }
            mdc.UpdateItems();
        }
        /// <summary>
        /// A null Items is replaced by an empty ObservableCollection&lt;object&gt; with the handler
        /// attached. OnItemsChanged then removes and re-adds that handler, so it ends up subscribed
        /// once.
        /// </summary>
        private static object CoerceItems(DependencyObject obj, object value)
        {
            if (value == null)
            {
                var mdc = obj as MasterDetailControl;
                ObservableCollection<object> items = new ObservableCollection<object>();
                items.CollectionChanged += mdc.OnItemsCollectionChanged;
                return items;
            }
            return value;
        }

        /// <summary>
        /// Rebuilds every wrapper from scratch in Items order, which also refills the selector.
        /// </summary>
        private void UpdateItems()
        {
            ClearItems();
            foreach (object o in Items)
            {
                AddItem(o);
            }
        }
        /// <summary>
        /// Takes each wrapper out of the logical tree before the list is cleared. The selector is
        /// emptied too, so its positions keep matching m_items.
        /// </summary>
        private void ClearItems()
        {
            foreach (MasterDetail md in m_items)
            {
                RemoveLogicalChild(md);
            }
            m_items.Clear();
            if (m_selector != null)
            {
                m_selector.Items.Clear();
            }
        }
        /// <summary>
        /// Mirrors one change of the source list onto m_items and the selector at the same
        /// positions. Removals run before additions, so a Replace or Move becomes a removal at the
        /// old index followed by an insert at the new index.
        /// </summary>
        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateItems();
            }
            else
            {
                if (e.OldItems != null)
                {
                    // The index is moved back after each RemoveAt.
                    int index = e.OldStartingIndex + e.OldItems.Count - 1;
                    // Removal starts at the last old position and walks down, so the positions
                    // still to be removed stay valid. For example, OldStartingIndex 2 with three
                    // old items removes 4, then 3, then 2.
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveLogicalChild(m_items[index]);
                        m_items.RemoveAt(index);
                        if (m_selector != null)
                        {
                            m_selector.Items.RemoveAt(index);
                        }
                        index--;
                    }
                }
                if (e.NewItems != null)
                {
                    // New wrappers go in at consecutive positions from NewStartingIndex, e.g. two
                    // items at 1 land at 1 and 2.
                    int index = e.NewStartingIndex;
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        InsertItem(e.NewItems[i], index);
                        index++;
                    }
                }
            }
        }
        /// <summary>
        /// Appends one wrapper. If SelectedIndex equals the count before appending, that index was
        /// waiting for this position, e.g. SelectedIndex 2 set while two items exist is resolved
        /// when the third arrives.
        /// </summary>
        private void AddItem(object item)
        {
            MasterDetail md = GetMasterDetail(item);
            bool needsReset = (SelectedIndex == m_items.Count);
            m_items.Add(md);
            AddLogicalChild(md);
            if (m_selector != null)
            {
                m_selector.Items.Add(md.Master);
            }

            if (needsReset)
            {
                // Items already holds the new entry here, so SelectedItem becomes that entry.
                SelectedItem = Items[SelectedIndex];
            }
        }
        /// <summary>
        /// Works like AddItem at a given position, with the same comparison of SelectedIndex
        /// against the count before the insert.
        /// </summary>
        private void InsertItem(object item, int index)
        {
            MasterDetail md = GetMasterDetail(item);

            bool needsReset = (SelectedIndex == m_items.Count);
            m_items.Insert(index, md);
            AddLogicalChild(md);
            if (m_selector != null)
            {
                m_selector.Items.Insert(index, md.Master);
            }

            if (needsReset)
            {
                SelectedItem = Items[SelectedIndex];
            }
        }
        /// <summary>
        /// An item that is already a MasterDetail is used as is, which lets an entry supply its own
        /// Master and Detail; any other item is wrapped with itself as both.
        /// </summary>
        private MasterDetail GetMasterDetail(object item)
        {
            MasterDetail md = item as MasterDetail;
            if (md == null)
            {
                md = new MasterDetail()
                {
                    Master = item,
                    Detail = item,
                };
            }
            return md;
        }
        /// <summary>
        /// Creates the list on any first access, so ClearItems and UpdateItems work even when run
        /// from the Items callback during construction.
        /// </summary>
        private List<MasterDetail> m_items
        {
            get
            {
                if (__private__items == null)
                {
                    __private__items = new List<MasterDetail>();
                }
                return __private__items;
            }
        }
        /// <summary>
        /// Reports the wrappers as the logical children, matching the AddLogicalChild and
        /// RemoveLogicalChild calls made as they enter and leave m_items.
        /// </summary>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return ((List<MasterDetail>)m_items).GetEnumerator(); }
        }

        /// <summary>
        /// Copies the current property values onto the parts, since earlier callbacks had nothing
        /// to forward to. The selector is filled through its Items collection, so the template must
        /// not set its ItemsSource.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_selector = GetTemplateChild("PART_MasterSelector") as Selector;
            if (m_selector != null)
            {
                m_selector.ItemTemplate = MasterTemplate;
                m_selector.ItemTemplateSelector = MasterTemplateSelector;
                m_selector.ItemStringFormat = MasterStringFormat;
                m_selector.SelectionChanged += OnSelectorSelectionChanged;
                foreach (MasterDetail item in m_items)
                {
                    m_selector.Items.Add(item.Master);
                }
                // SelectedIndex is pushed once the selector has loaded, and the handler unhooks
                // itself so it runs once.
                m_selector.Loaded += m_selector_Loaded;
            }
            m_content = GetTemplateChild("PART_DetailPresenter") as ContentPresenter;
            if (m_content != null)
            {
                m_content.ContentTemplate = DetailTemplate;
                m_content.ContentTemplateSelector = DetailTemplateSelector;
                m_content.ContentStringFormat = DetailStringFormat;

                // Selector positions match m_items, so the selector's index picks the wrapper
                // whose Detail is shown.
                if ((m_selector != null) && (m_selector.SelectedIndex >= 0))
                {
                    m_content.Content = m_items[m_selector.SelectedIndex].Detail;
                }
            }
        }
        private void m_selector_Loaded(object sender, RoutedEventArgs e)
        {
            m_selector.Loaded -= m_selector_Loaded;
            m_selector.SelectedIndex = SelectedIndex;
        }
        /// <summary>
        /// An index in range shows that wrapper's Detail and copies the index back to
        /// SelectedIndex. Any other index, such as -1, only empties the presenter and leaves
        /// SelectedIndex as it was.
        /// </summary>
        private void OnSelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((m_selector.SelectedIndex >= 0) && (m_selector.SelectedIndex < m_items.Count))
            {
                MasterDetail md = m_items[m_selector.SelectedIndex];
                if (m_content != null)
                {
                    m_content.Content = md.Detail;
                }
                SelectedIndex = m_selector.SelectedIndex;
            }
            else
            {
                if (m_content != null)
                {
                    m_content.Content = null;
                }
            }
        }

        /// <summary>
        /// Ties the collection subscription and the wrappers to the Loaded and Unloaded lifetime.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Loaded += new RoutedEventHandler(this.MasterDetailControl_Loaded);
            Unloaded += new RoutedEventHandler(this.MasterDetailControl_Unloaded);
        }
        /// <summary>
        /// On each load the handler is reattached and all wrappers are rebuilt, because Unloaded
        /// detached and cleared them and source changes in between were not tracked.
        /// </summary>
        private void MasterDetailControl_Loaded(object sender, RoutedEventArgs e)
        {
            INotifyCollectionChanged col = this.Items as INotifyCollectionChanged;
            if (col != null)
            {
                col.CollectionChanged -= this.OnItemsCollectionChanged;
                col.CollectionChanged += this.OnItemsCollectionChanged;
            }
            this.UpdateItems();
        }
        /// <summary>
        /// Stops listening and drops all wrappers and selector items, while Items itself keeps its
        /// contents.
        /// </summary>
        private void MasterDetailControl_Unloaded(object sender, RoutedEventArgs e)
        {
            INotifyCollectionChanged col = this.Items as INotifyCollectionChanged;
            if (col != null)
            {
                col.CollectionChanged -= this.OnItemsCollectionChanged;
            }
            this.ClearItems();
        }
        /// <summary>
        /// Items defaults to null and members such as UpdateItems and CoerceSelectedItem
        /// dereference it, so a collection is set here; that runs OnItemsChanged, which hooks it.
        /// </summary>
        public MasterDetailControl()
        {
            ObservableCollection<object> items = new ObservableCollection<object>();
            Items = items;
        }
    }
}
