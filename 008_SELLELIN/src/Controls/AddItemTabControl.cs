using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SELLELIN.Controls
{
    /// <summary>
    /// This is a tab control whose tabs are built from ItemList, plus an optional "new" tab at one
    /// end. The item tabs always sit on the other side of that tab.
    /// </summary>
    public class AddItemTabControl : TabControl
    {
        #region Add New Event
        /// <summary>
        /// Item added routed event
        /// </summary>
        public static readonly RoutedEvent AddNewEvent = EventManager.RegisterRoutedEvent("AddNew", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(AddItemTabControl));

        /// <summary>
        /// Called when user wants to add a new item
        /// </summary>
        public event RoutedEventHandler AddNew
        {
            add { AddHandler(AddNewEvent, value); }
            remove { RemoveHandler(AddNewEvent, value); }
        }

        /// <summary>
        /// Raise the routed event
        /// </summary>
        public void RaiseAddNewEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(AddNewEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Default contructor
        /// </summary>
        public AddItemTabControl()
        {
            // This runs before any properties are set, so it adds only the new tab, using the
            // default settings.
            BuildItems();
        }
        #endregion

        /// <summary>
        /// Get if the item list is a notifying container
        /// </summary>
        public bool Observable { get; private set; }

        #region Allow New

        public static readonly DependencyProperty AllowNewItemProperty = DependencyProperty.Register("AllowNewItem",
            typeof(bool), typeof(AddItemTabControl), new UIPropertyMetadata(true,
                OnAllowNewItemChanged));

        /// <summary>
        /// Gets or sets if the space for a new item should be counted
        /// </summary>
        public bool AllowNewItem
        {
            get { return (bool)GetValue(AllowNewItemProperty); }
            set { SetValue(AllowNewItemProperty, value); }
        }

        /// <summary>
        /// This adds or removes only the new tab. Because the new tab is assumed to be at the end
        /// InsertAtEnd selects, removal takes the last or first item.
        /// </summary>
        private static void OnAllowNewItemChanged(object depObj, DependencyPropertyChangedEventArgs args)
        {
            AddItemTabControl control = depObj as AddItemTabControl;

            if (control != null)
            {
                if (control.AllowNewItem)
                    control.AddNewTab();
                else
                {
                    if (control.InsertAtEnd)
                        control.Items.RemoveAt(control.Items.Count - 1);
                    else
                        control.Items.RemoveAt(0);
                }
            }
        }
        #endregion
        #region Item List

        public static readonly DependencyProperty ItemListProperty = DependencyProperty.Register("ItemList",
            typeof(IList), typeof(AddItemTabControl), new UIPropertyMetadata(null,
                OnItemListChanged));

        /// <summary>
        /// Gets or sets the item list providing data to display and control
        /// </summary>
        public IList ItemList
        {
            get { return (IList)GetValue(ItemListProperty); }
            set { SetValue(ItemListProperty, value); }
        }

        /// <summary>
        /// The handler is moved from the old collection to the new one so that a replaced list
        /// stops updating the tabs.
        /// </summary>
        private static void OnItemListChanged(object depObj, DependencyPropertyChangedEventArgs args)
        {
            AddItemTabControl control = depObj as AddItemTabControl;

            if (control == null)
                return;

            INotifyCollectionChanged oldCollection = args.OldValue as INotifyCollectionChanged;

            if (oldCollection != null)
                oldCollection.CollectionChanged -= control.OnCollectionChanged;

            INotifyCollectionChanged collection = control.ItemList as INotifyCollectionChanged;

            if (collection != null)
            {
                control.Observable = true;
                collection.CollectionChanged += control.OnCollectionChanged;
            }
            else
                control.Observable = false;

            control.BuildItems();
        }
        #endregion

        /// <summary>
        /// Build the tab items from the ItemList (if not null).
        /// Also adds the new tab add button is AllowsNew is true
        /// </summary>
        private void BuildItems()
        {
            // The list is rebuilt from scratch, which means every tab, including the new tab, is
            // recreated.
            Items.Clear();

            if (AllowNewItem)
                AddNewTab();

            if (ItemList != null)
            {
                foreach (var item in ItemList)
                    BuildItem(item);
            }
            // SelectLast assumes at least one item tab exists. With no data and AllowNewItem set,
            // it selects the new tab or an index that does not exist.
            SelectLast();
        }

        /// <summary>
        /// Select the last item in collection
        /// </summary>
        public void SelectLast()
        {
            // This skips over the new tab. At the end, the newest item is at Count - 2. At the
            // front, items are inserted at index 1, so the newest item is there.
            if (AllowNewItem)
            {
                if (InsertAtEnd)
                    SelectedIndex = Items.Count - 2;
                else
                    SelectedIndex = 1;
            }
            else
            {
                if (InsertAtEnd)
                    SelectedIndex = Items.Count - 1;
                else
                    SelectedIndex = 0;
            }
        }

        #region Collection Changed Handling
        /// <summary>
        /// Handle the collection changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset carries no item lists, so the only way to handle it is a full rebuild.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                BuildItems();
                return;
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    // Tabs are matched by reference to their DataContext. If the same object
                    // appears twice in the list, the first matching tab is removed.
                    TabItem oldItem = SearchFor(item);

                    if (oldItem != null)
                        Items.Remove(oldItem);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                    BuildItem(item);
            }
            SelectLast();
        }
        #endregion
        #region Item Manipulation
        /// <summary>
        /// Adds the item to the tab list
        /// </summary>
        /// <param name="item">Item to be added</param>
        private void BuildItem(object item)
        {
            TabItem tab = new TabItem();
            tab.Header = item;
            tab.HeaderTemplate = ItemHeaderTemplate;
            tab.Content = item;
            tab.ContentTemplate = ItemTemplate;
            tab.Style = ItemContainerStyle;
            tab.DataContext = item;

            // New item tabs go next to the new tab, so the newest item is always the one
            // SelectLast picks.
            if (InsertAtEnd)
            {
                if (AllowNewItem)
                    Items.Insert(Items.Count - 1, tab);
                else
                    Items.Add(tab);
            }
            else
            {
                if (AllowNewItem)
                    Items.Insert(1, tab);
                else
                    Items.Insert(0, tab);
            }
        }

        /// <summary>
        /// Add the new tab button to the items
        /// </summary>
        private void AddNewTab()
        {
            TabItem tab = new TabItem();
            tab.Header = NewHeader;
            tab.HeaderTemplate = NewHeaderTemplate;
            // The tab has no content. PreviewMouseDown is handled so that clicking it raises
            // AddNew instead of selecting it.
            tab.PreviewMouseDown += NewItem_PreviewMouseDown;

            if (InsertAtEnd)
                Items.Add(tab);
            else
                Items.Insert(0, tab);
        }
        #endregion
        #region Event Handling

        /// <summary>
        /// An event for the new tab button has been raised
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RaiseAddNewEvent();
            e.Handled = true;
        }
        #endregion

        /// <summary>
        /// Adds a new item to the items list
        /// </summary>
        /// <param name="item">The object to be added</param>
        public void AddNewItem(object item)
        {
            // This adds only a tab. ItemList is not changed, so calling this with an observable
            // list as well as adding to the list creates the tab twice.
            BuildItem(item);
            SelectLast();
        }

        /// <summary>
        /// Search for the associated tab item based on its data context
        /// </summary>
        /// <param name="item">Item to search for</param>
        /// <returns>The tab representing the object, is there is one, otherwise null</returns>
        private TabItem SearchFor(object item)
        {
            foreach (var tabItem in Items)
            {
                TabItem curItem = tabItem as TabItem;

                // Only the new tab has a null DataContext, so searching for null finds it.
                if (curItem != null && curItem.DataContext == item)
                    return (curItem);
            }
            return (null);
        }
        #region Item Header Template
        public static readonly DependencyProperty ItemHeaderTemplateProperty = DependencyProperty.Register("ItemHeaderTemplate",
            typeof(DataTemplate), typeof(AddItemTabControl), new UIPropertyMetadata(null));

        /// <summary>
        /// The data template to display for the item header
        /// </summary>
        public DataTemplate ItemHeaderTemplate
        {
            get { return (DataTemplate)GetValue(ItemHeaderTemplateProperty); }
            set { SetValue(ItemHeaderTemplateProperty, value); }
        }
        #endregion
        #region New Item Header

        public static readonly DependencyProperty NewHeaderProperty = DependencyProperty.Register("NewHeader",
            typeof(object), typeof(AddItemTabControl), new UIPropertyMetadata("+"));

        /// <summary>
        /// The header of the new item tab
        /// </summary>
        public object NewHeader
        {
            get { return GetValue(NewHeaderProperty); }
            set { SetValue(NewHeaderProperty, value); }
        }
        public static readonly DependencyProperty NewHeaderTemplateProperty = DependencyProperty.Register("NewHeaderTemplate",
            typeof(DataTemplate), typeof(AddItemTabControl), new UIPropertyMetadata(null));

        /// <summary>
        /// The new item tab header template
        /// </summary>
        public DataTemplate NewHeaderTemplate
        {
            get { return (DataTemplate)GetValue(NewHeaderTemplateProperty); }
            set { SetValue(NewHeaderTemplateProperty, value); }
        }
        #endregion
        #region Insert At End
        /// <summary>
        /// Insert at end dependency property
        /// </summary>
        public static readonly DependencyProperty InsertAtEndProperty = DependencyProperty.Register("InsertAtEnd",
            typeof(bool), typeof(AddItemTabControl), new UIPropertyMetadata(true,
                OnInsertAtEndChanged));

        /// <summary>
        /// Gets or Sets if new items are inserted at the end instead of the beginning
        /// </summary>
        public bool InsertAtEnd
        {
            get { return (bool)GetValue(InsertAtEndProperty); }
            set { SetValue(InsertAtEndProperty, value); }
        }

        /// <summary>
        /// This moves the new tab to the other end, assuming it is currently at the old end.
        /// </summary>
        private static void OnInsertAtEndChanged(object depObj, DependencyPropertyChangedEventArgs args)
        {
            AddItemTabControl control = depObj as AddItemTabControl;

            if (control != null && control.AllowNewItem)
            {
                if (control.InsertAtEnd)
                {
                    control.Items.RemoveAt(0);
                    control.AddNewTab();
                }
                else
                {
                    control.Items.RemoveAt(control.Items.Count - 1);
                    control.AddNewTab();
                }
            }
        }
        #endregion
    }
}
