/*
 * Shows a popup menu of items and hands the caller a task that completes with the item the user
 * picks. Select stores a TaskCompletionSource in m_selectTask and opens the menu from BuildMenu;
 * while that field is non-null, a selection is pending and later Select calls reuse it. Every
 * completion path does the same two things: it completes the task with TrySetResult and sets the
 * field back to null. A plain item completes it with its Tag. The create item completes it with
 * the result of CreateOperation, or with null if there is none. Closing the menu completes it with
 * null, but when a create option exists that check is deferred, so a create click recorded in
 * m_createClicked can finish the task first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MvvmPearls.Assets;
using SELLELIN.Tools;

namespace MvvmPearls.Controls
{
    public partial class SelectMenu : DependencyObject
    {
        #region Dependency Properties

        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
                                                                                              typeof(IEnumerable<object>),
                                                                                              typeof(SelectMenu),
                                                                                              new UIPropertyMetadata(null));

        public IEnumerable<object> Items
        {
            get { return (IEnumerable<object>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups",
                                                                                               typeof(IEnumerable<IEnumerable<object>>),
                                                                                               typeof(SelectMenu),
                                                                                               new UIPropertyMetadata(null));
        public IEnumerable<IEnumerable<object>> Groups
        {
            get { return (IEnumerable<IEnumerable<object>>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        public static readonly DependencyProperty IconTemplateProperty = DependencyProperty.Register("IconTemplate",
                                                                                                     typeof(DataTemplate),
                                                                                                     typeof(SelectMenu),
                                                                                                     new UIPropertyMetadata(null));

        public DataTemplate IconTemplate 
        {
            get { return (DataTemplate)GetValue(IconTemplateProperty); }
            set { SetValue(IconTemplateProperty, value); }
        }

        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate",
                                                                                                         typeof(DataTemplate),
                                                                                                         typeof(SelectMenu),
                                                                                                         new UIPropertyMetadata(null));

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        /// <summary>
        /// OnMenuClosed reads this flag: when it is true, dismissal is checked later at ContextIdle
        /// priority instead of immediately.
        /// </summary>
        public static readonly DependencyProperty AddCreateOptionProperty = DependencyProperty.Register("AddCreateOption",
                                                                                                        typeof(bool),
                                                                                                        typeof(SelectMenu),
                                                                                                        new UIPropertyMetadata(false));

        public bool AddCreateOption
        {
            get { return (bool)GetValue(AddCreateOptionProperty); }
            set { SetValue(AddCreateOptionProperty, value); }
        }

        /// <summary>
        /// A plain CLR property, not a dependency property, so it cannot be bound or styled. When
        /// it is null, clicking the create item completes the selection with null.
        /// </summary>
        public Func<Task<object>> CreateOperation { get; set; }

        /// <summary>
        /// The default "Create new..." becomes the create item's header in GenerateCreateItem.
        /// </summary>
        public static readonly DependencyProperty CreateTextProperty = DependencyProperty.Register("CreateText",
                                                                                                    typeof(string),
                                                                                                    typeof(SelectMenu),
                                                                                                    new UIPropertyMetadata("Create new..."));
        public string CreateText
        {
            get { return (string)GetValue(CreateTextProperty); }
            set { SetValue(CreateTextProperty, value); }
        }

        public static readonly DependencyProperty CreateTemplateProperty = DependencyProperty.Register("CreateTemplate",
                                                                                                       typeof(DataTemplate),
                                                                                                       typeof(SelectMenu),
                                                                                                       new UIPropertyMetadata(null));

        public DataTemplate CreateTemplate
        {
            get { return (DataTemplate)GetValue(CreateTemplateProperty);}
            set { SetValue(CreateTemplateProperty, value);}
        }

        public static readonly DependencyProperty AddNoneOptionProperty = DependencyProperty.Register("AddNoneOption",
                                                                                                      typeof(bool),
                                                                                                      typeof(SelectMenu),
                                                                                                      new UIPropertyMetadata(false));

        public bool AddNoneOption
        {
            get         {   return (bool)GetValue(AddNoneOptionProperty); }
            set         {   SetValue(AddNoneOptionProperty, value); }
        }

        /// <summary>
        /// The default "(None)" becomes the none item's header in GenerateNoneItem.
        /// </summary>
        public static readonly DependencyProperty NoneTextProperty = DependencyProperty.Register("NoneText",
                                                                                                  typeof(string),
                                                                                                  typeof(SelectMenu),
                                                                                                  new UIPropertyMetadata("(None)"));

        public string NoneText
        {
            get { return (string)GetValue(NoneTextProperty);}
            set { SetValue(NoneTextProperty, value);}
        }

        public static readonly DependencyProperty NoneTemplateProperty = DependencyProperty.Register("NoneTemplate",
                                                                                                     typeof(DataTemplate),
                                                                                                     typeof(SelectMenu),
                                                                                                     new UIPropertyMetadata(null));

        public DataTemplate NoneTemplate
        {
            get { return (DataTemplate)GetValue(NoneTemplateProperty); }
            set { SetValue(NoneTemplateProperty, value); }
        }

        #endregion

        /// <summary>
        /// Non-null only while a selection is pending; every handler that completes it also sets it
        /// back to null, so the next Select opens a fresh menu.
        /// </summary>
        private TaskCompletionSource<object> m_selectTask;

        /// <summary>
        /// True once the create item of the pending selection has been clicked.
        /// </summary>
        private bool m_createClicked;

        /// <summary>
        /// The returned task completes with the chosen item's Tag. It completes with null for the
        /// none option, for dismissal without choosing create, or for create without a
        /// CreateOperation.
        /// </summary>
        public Task<object> Select(UIElement target = null, PlacementMode placement = PlacementMode.Bottom)
        {

            // If a selection is already pending, no second menu is built and the caller receives
            // the same pending task.
            if (m_selectTask == null)
            {
                m_selectTask = new TaskCompletionSource<object>();
                // Reset for every new selection, so a create click from an earlier round cannot
                // stop the deferred dismissal in OnMenuClosed from completing this one.
                m_createClicked = false;

                var menu = BuildMenu(target, placement);
                menu.IsOpen = true;
            }

            return m_selectTask.Task;
        }

        /// <summary>
        /// The data item serves three roles: it is the header content, the icon content and the Tag
        /// that OnMenuItemClicked returns as the result.
        /// </summary>
        private MenuItem GenerateItem(object item)
        {
            var menuItem = new MenuItem();
            menuItem.Header = item;
            menuItem.HeaderTemplate = ContentTemplate;

            // A separate ContentControl lets the icon render the same item through IconTemplate,
            // independently of the header's ContentTemplate.
            var icon = new ContentControl();
            icon.Content = item;
            icon.ContentTemplate = IconTemplate;
            menuItem.Icon = icon;
            menuItem.Tag = item;
            menuItem.Click += OnMenuItemClicked;

            return menuItem;
        }

        private MenuItem GenerateNoneItem()
        {
            var menuItem = new MenuItem();
            menuItem.Header = NoneText;
            menuItem.HeaderTemplate = NoneTemplate;
            // A null Tag makes a click on this item complete the selection with null, the same
            // result as dismissing the menu.
            menuItem.Tag = null;
            menuItem.Click += OnMenuItemClicked;

            return menuItem;
        }

        private void OnMenuItemClicked(object sender, RoutedEventArgs args)
        {
            var item = sender as MenuItem;

            // The handler unsubscribes itself, so an item cannot complete a selection twice.
            item.Click -= OnMenuItemClicked;

            // TrySetResult does not throw if the task was already completed by another path.
            m_selectTask.TrySetResult(item.Tag);
            m_selectTask = null;
        }

        private MenuItem GenerateCreateItem()
        {
            var menuItem = new MenuItem();
            menuItem.Header = CreateText;
            menuItem.HeaderTemplate = CreateTemplate;
            // This item gets no Tag; its click goes to OnCreateClicked, which produces the result
            // from CreateOperation instead.
            menuItem.Icon = Icons.NewIcon;
            menuItem.Click += OnCreateClicked;

            return menuItem;
        }

        private void OnCreateClicked(object sender, RoutedEventArgs args)
        {
            var item = sender as MenuItem;
            item.Click -= OnCreateClicked;

            if (CreateOperation != null)
            {
                // Set before CreateOperation runs, so the deferred check in OnMenuClosed sees that
                // create was chosen and leaves the task for the continuation.
                m_createClicked = true;
                var createTask = CreateOperation();

                // Example: if CreateOperation's task finishes with an object X, the pending
                // selection yields X; if it faults or is canceled, the selection yields null. The
                // null check skips the work when the selection was already completed and cleared.
                createTask.ContinueWith(task => {
                    if (m_selectTask != null)
                    {
                        if (task.Status == TaskStatus.RanToCompletion)
                        {
                            m_selectTask.TrySetResult(task.Result);
                        }
                        else
                        {
                            m_selectTask.TrySetResult(null);
                        }

                        m_selectTask = null;
                    }
                
                });

                // Marks the routed Click as handled, but only when a CreateOperation exists.
                args.Handled = true;
            }
            else
            {
                // Without a CreateOperation, the create item behaves like the none option and
                // completes the selection with null.
                if (m_selectTask != null)
                {
                    m_selectTask.TrySetResult(null);
                    m_selectTask = null;
                }
            }
        }

        private void OnMenuClosed(object sender, RoutedEventArgs args)
        {
            var item = sender as ContextMenu;
            // The handler detaches itself from the menu, so each menu completes at most one
            // dismissal.
            item.Closed -= OnMenuClosed;

            // With a create option present, closing the menu leaves the task pending when create
            // was clicked so that the create continuation can complete it. Otherwise dismissal
            // yields null. After an item
            // click the field is already null, so nothing is overwritten.
            if (m_selectTask != null && !AddCreateOption)
            {
                m_selectTask.TrySetResult(null);
                m_selectTask = null;
            }
            else if (m_selectTask != null)
            {
                // Captured so the deferred callback can confirm that the same selection is still
                // pending before it completes anything.
                var pending = m_selectTask;
                // ContextIdle runs after higher-priority dispatcher work. Example: the user clicks
                // create with a CreateOperation set, m_createClicked becomes true, and this
                // callback then does nothing, leaving the continuation to complete the task. If
                // the menu was simply dismissed, the flag is false and the task completes with
                // null.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                {
                    if (m_selectTask == pending && !m_createClicked)
                    {
                        pending.TrySetResult(null);
                        m_selectTask = null;
                    }
                }));
            }
        }
    }
}
