/*
 * A drop-down selector that mirrors a bound source collection into a list of wrapper entries,
 * optionally led by a none entry and followed by a create entry. ItemsSource changes queue a full
 * rebuild on the dispatcher, while collection notifications are applied to the wrapper list by
 * index. SelectedItem and InternalSelectedItem update each other through their change callbacks,
 * which compare objects by reference to tell list picks apart from outside assignments. Picking
 * the create entry raises the Create routed event and then queues a reset of the selection.
 */
using System;
using System.Linq;
using MvvmPearls.Threading;
using SELLELIN.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using MvvmPearls.Utilities;

namespace MvvmPearls.Controls
{
  [TemplatePart(Name = "PART_Selector", Type = typeof(ComboBox))]
  public partial class ObjectSelector : Control
  {
    /// <summary>
    /// Registers the default style key so the theme style for this type applies, and binds both
    /// commands once for the class so every instance handles them.
    /// </summary>
    static ObjectSelector() 
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ObjectSelector),
        new FrameworkPropertyMetadata(typeof(ObjectSelector)));
      CommandManager.RegisterClassCommandBinding(typeof(ObjectSelector), new CommandBinding(ClearSelectionCommand, OnExecuteClearSelection));
      CommandManager.RegisterClassCommandBinding(typeof(ObjectSelector), new CommandBinding(EditSelectedCommand, OnExecuteEditSelected, OnCanExecuteEditSelected));
    }

    public ObjectSelector()
    {
      // Each instance gets its own observable list here rather than a metadata default, which
      // would be shared by all instances.
      InternalItemsSource = new ObservableCollection<ObjectSelectorWrapper<Object>>();
    }

    /// <summary>
    /// Null until OnApplyTemplate runs, and stays null if the template has no ComboBox named
    /// PART_Selector; ClearSelection checks for that.
    /// </summary>
    private ComboBox m_comboBox;

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      m_comboBox = GetTemplateChild("PART_Selector") as ComboBox;
    }

    /// <summary>
    /// Unless m_internalUpdate is set, nulling SelectedItem flows into InternalSelectedItem, whose
    /// coercion may pick the first entry. The combo box index is then reset directly, and
    /// SelectionCleared is raised last so that handlers see the cleared state.
    /// </summary>
    public void ClearSelection()
    {
      SelectedItem = null;
      if (m_comboBox != null)
        m_comboBox.SelectedIndex = -1;
      RaiseSelectionClearedEvent();
    }

    public static readonly DependencyProperty NoneTextProperty =
      DependencyProperty.Register("NoneText", typeof(String), typeof(ObjectSelector),
      new UIPropertyMetadata("(None)"));

    public String NoneText
    {
      get { return (String)GetValue(NoneTextProperty); }
      set { SetValue(NoneTextProperty, value); }
    }

    public static readonly DependencyProperty CanSelectNoneProperty
      = DependencyProperty.Register("CanSelectNone", typeof (bool), typeof (ObjectSelector),
        new UIPropertyMetadata(true, OnCanSelectNoneChanged));

    public bool CanSelectNone
    {
      get { return (bool) GetValue(CanSelectNoneProperty); }
      set { SetValue(CanSelectNoneProperty, value); }
    }

    private static void OnCanSelectNoneChanged(DependencyObject depObj,
      DependencyPropertyChangedEventArgs e)
    {
      var ctrl = depObj as ObjectSelector;
      var internalList = ctrl.InternalItemsList;
      if (ctrl.CanSelectNone)
      {
        var noneObject
          = new ObjectSelectorWrapper<Object>
          {
            Object = null,
            Create = false,
          };
        // The none entry goes to index 0, which is why OnItemsChanged shifts source indexes by one
        // while CanSelectNone is true; an existing selection is kept.
        internalList.Insert(0, noneObject);
        if (ctrl.InternalSelectedItem == null)
          ctrl.InternalSelectedItem = noneObject;
      }
      else
        internalList.RemoveFirst();
    }

    public static readonly DependencyProperty ItemsSourceProperty
      = DependencyProperty.Register("ItemsSource", typeof (IEnumerable<Object>), typeof (ObjectSelector),
        new UIPropertyMetadata(null, OnItemsSourceChanged));

    public IEnumerable<Object> ItemsSource
    {
      get { return (IEnumerable<Object>) GetValue(ItemsSourceProperty); }
      set { SetValue(ItemsSourceProperty, value); }
    }

    /// <summary>
    /// Moves the collection-changed subscription from the old source to the new one; sources
    /// without notifications are still read by the rebuild but are not tracked afterwards.
    /// </summary>
    private static void OnItemsSourceChanged(DependencyObject depObj,
      DependencyPropertyChangedEventArgs e)
    {
      var ctrl = depObj as ObjectSelector;

      var oldValue = e.OldValue as INotifyCollectionChanged;
      if (oldValue != null)
        oldValue.CollectionChanged -= ctrl.OnItemsChanged;
      var newValue = e.NewValue as INotifyCollectionChanged;
      if (newValue != null)
        newValue.CollectionChanged += ctrl.OnItemsChanged;

      // The flag is raised before the rebuild is queued so that SelectedItem changes are not
      // looked up in the wrapper list until it is rebuilt; BeginInvoke runs InitInternalItems
      // after this callback returns.
      ctrl.m_internalUpdate = true;
      Action action = ctrl.InitInternalItems;
      ctrl.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
        action);
    }

    /// <summary>
    /// Mirrors source changes into the wrapper list by index, shifted by one past the none entry
    /// at index 0 when there is one.
    /// </summary>
    private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      Execute.OnUIThread(() =>
      {
        // Example: with the none entry present, a source Add of two items at NewStartingIndex 2
        // inserts wrappers at list indexes 3 and 4.
        int offset = CanSelectNone ? 1 : 0;
        switch (e.Action)
        {
          case NotifyCollectionChangedAction.Add:
            for (var i = 0; i < e.NewItems.Count; i++)
            {
              var item = e.NewItems[i];
              InternalItemsList.Insert(offset + e.NewStartingIndex + i,
                  new ObjectSelectorWrapper<object>
                  {
                    Object = item,
                    Create = false,
                  });
            }
            break;
          case NotifyCollectionChangedAction.Move:
            // Each moved item gets a fresh wrapper, so the entry is no longer the same wrapper
            // instance as before.
            for (int i = 0; i < e.OldItems.Count; i++)
            {
              int oldIndex = offset + e.OldStartingIndex + i;
              int newIndex = offset + e.NewStartingIndex + i;
              object item = e.OldItems[i];
              InternalItemsList.RemoveAt(oldIndex);
              InternalItemsList.Insert(newIndex + i, new ObjectSelectorWrapper<object>
              {
                Object = item,
                Create = false,
              });
            }
            break;
          case NotifyCollectionChangedAction.Remove:
            for (int i = 0; i < e.OldItems.Count; i++)
            {
              // The same index is reused on each pass because later entries shift down: removing
              // three items from source index 1 with offset 1 calls RemoveAt(2) three times.
              InternalItemsList.RemoveAt(offset + e.OldStartingIndex);
            }
            break;
          // Replace, Reset and any other action rebuild the whole list.
          default:
            InitInternalItems();
            break;
        }
      });
    }

    private static readonly DependencyPropertyKey InternalItemsSourcePropertyKey
      = DependencyProperty.RegisterReadOnly("InternalItemsSource"
      , typeof(IEnumerable<ObjectSelectorWrapper<Object>>)
      , typeof(ObjectSelector), new UIPropertyMetadata(null));

    public IEnumerable<ObjectSelectorWrapper<Object>> InternalItemsSource
    {
      get
      {
        return (IEnumerable<ObjectSelectorWrapper<Object>>)GetValue(InternalItemsSourceProperty);
      }
      private set
      {
        SetValue(InternalItemsSourcePropertyKey, value);
      }
    }

    /// <summary>
    /// Must stay below InternalItemsSourcePropertyKey, because static fields initialize in textual
    /// order and the key would still be null here otherwise.
    /// </summary>
    public static readonly DependencyProperty InternalItemsSourceProperty
      = InternalItemsSourcePropertyKey.DependencyProperty;

    /// <summary>
    /// This cast holds because the constructor assigns an ObservableCollection.
    /// </summary>
    private IList<ObjectSelectorWrapper<Object>> InternalItemsList
    {
      get
      {
        return (IList<ObjectSelectorWrapper<Object>>)InternalItemsSource;
      }
    }

    public static readonly DependencyProperty CanCreateObjectsProperty
      = DependencyProperty.Register("CanCreateObjects", typeof (bool), typeof (ObjectSelector),
        new UIPropertyMetadata(true, OnCanCreateObjectsChanged));

    public bool CanCreateObjects
    {
      get { return (bool) GetValue(CanCreateObjectsProperty); }
      set { SetValue(CanCreateObjectsProperty, value); }
    }

    /// <summary>
    /// Like CanSelectNone, this runs only when the value changes: true appends the create entry at
    /// the end, and false removes the last entry.
    /// </summary>
    private static void OnCanCreateObjectsChanged(DependencyObject depObj,
      DependencyPropertyChangedEventArgs e)
    {
      var ctrl = depObj as ObjectSelector;

      var internalList = ctrl.InternalItemsList;
      if (ctrl.CanCreateObjects)
      {
        internalList.Add(new ObjectSelectorWrapper<Object>
        {
          Object = null,
          Create = true,
        });
      }
      else
        internalList.RemoveLast();
    }

    public static readonly DependencyProperty CreateTextProperty
      = DependencyProperty.Register("CreateText", typeof (String), typeof (ObjectSelector),
        new UIPropertyMetadata("Create new..."));

    public String CreateText
    {
      get { return (String) GetValue(CreateTextProperty); }
      set { SetValue(CreateTextProperty, value); }
    }

    public static readonly DependencyProperty InternalSelectedItemProperty
      = DependencyProperty.Register("InternalSelectedItem", typeof(ObjectSelectorWrapper<Object>), typeof(ObjectSelector),
        new UIPropertyMetadata(null, OnInternalSelectedItemChanged, OnCoerceInternalSelectedItem));

    public ObjectSelectorWrapper<Object> InternalSelectedItem
    {
      get { return (ObjectSelectorWrapper<Object>) GetValue(InternalSelectedItemProperty); }
      set { SetValue(InternalSelectedItemProperty, value); }
    }

    /// <summary>
    /// A null or non-wrapper value becomes the first wrapper in InternalItemsSource when
    /// CanSelectNone is true (null if that list is empty); otherwise it stays null.
    /// </summary>
    private static object OnCoerceInternalSelectedItem(DependencyObject d, object baseValue)
    {
      var obj = d as ObjectSelector;
      var item = baseValue as ObjectSelectorWrapper<Object>;
      if (item == null)
      {
        if (!obj.CanSelectNone)
          return null;
        else
          return obj.InternalItemsSource.FirstOrDefault();
      }
      return baseValue;
    }

    /// <summary>
    /// Updates run only when SelectedItem still holds the previous entry's object, that is, when
    /// the user picks from the list rather than when SelectedItem drives the change.
    /// </summary>
    private static void OnInternalSelectedItemChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
    {
      var ctrl = depObj as ObjectSelector;
      var oldItem = args.OldValue as ObjectSelectorWrapper<Object>;
      // Example: A is selected and the user picks B, so SelectedItem still equals A.Object and
      // becomes B.Object. If SelectedItem is set to B.Object from outside instead,
      // OnSelectedItemChanged selects B, this check fails, and nothing is written back, which
      // avoids a loop.
      if ((ctrl.SelectedItem == (oldItem != null ? oldItem.Object : null)) && (ctrl.InternalSelectedItem != null))
      {
        if (ctrl.InternalSelectedItem.Create)
        {
          ctrl.RaiseCreateEvent();
          // The reset is queued so it runs after this callback returns, moving the selection off
          // the create entry to the first entry or to null.
          Action action = () => ctrl.InternalSelectedItem = ctrl.CanSelectNone
            ? ctrl.InternalItemsSource.FirstOrDefault()
            : null;
          Execute.OnUIThreadAsync(action);
        }
        // For the create or none entry this writes null, which clears SelectedItem.
        ctrl.SelectedItem = ctrl.InternalSelectedItem.Object;
      }
    }

    public static readonly DependencyProperty SelectedItemProperty
      = DependencyProperty.Register("SelectedItem", typeof(Object), typeof(ObjectSelector),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

    public Object SelectedItem
    {
      get { return GetValue(SelectedItemProperty); }
      set { SetValue(SelectedItemProperty, value); }
    }

    /// <summary>
    /// Set by OnItemsSourceChanged; while it is true, OnSelectedItemChanged leaves
    /// InternalSelectedItem alone.
    /// </summary>
    private bool m_internalUpdate;

    private static void OnSelectedItemChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
      var ctrl = depObj as ObjectSelector;

      if (!ctrl.m_internalUpdate)
      {
        if (ctrl.SelectedItem != null)
        {
          // The == on object compares references, so an equal but distinct instance or a boxed
          // value finds no wrapper and yields null, which coercion then handles.
          ctrl.InternalSelectedItem = ctrl.InternalItemsSource
            .FirstOrDefault(wrapper => (wrapper.Object == ctrl.SelectedItem));
        }
        else
          ctrl.InternalSelectedItem = null;
      }
    }

    public static readonly DependencyProperty ButtonContentTemplateProperty
      = DependencyProperty.Register("ButtonContentTemplate", typeof (DataTemplate), typeof (ObjectSelector), new UIPropertyMetadata(null));

    public DataTemplate ButtonContentTemplate
    {
      get { return (DataTemplate) GetValue(ButtonContentTemplateProperty); }
      set { SetValue(ButtonContentTemplateProperty, value); }
    }

    public static readonly DependencyProperty ComboBoxItemTemplateProperty
      = DependencyProperty.Register("ComboBoxItemTemplate", typeof (DataTemplate), typeof (ObjectSelector), new UIPropertyMetadata(null));

    public DataTemplate ComboBoxItemTemplate
    {
      get { return (DataTemplate) GetValue(ComboBoxItemTemplateProperty); }
      set { SetValue(ComboBoxItemTemplateProperty, value); }
    }

    /// <summary>
    /// Raised from OnInternalSelectedItemChanged when the create entry is picked, and bubbles with
    /// plain RoutedEventArgs.
    /// </summary>
    public static readonly RoutedEvent CreateEvent
        = EventManager.RegisterRoutedEvent("Create",
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObjectSelector));

    public event RoutedEventHandler Create
    {
      add { AddHandler(CreateEvent, value); }
      remove { RemoveHandler(CreateEvent, value); }
    }

    public void RaiseCreateEvent()
    {
      var args = new RoutedEventArgs(CreateEvent);
      RaiseEvent(args);
    }

    /// <summary>
    /// Raised by ClearSelection; setting SelectedItem to null directly does not raise it.
    /// </summary>
    public static readonly RoutedEvent SelectionClearedEvent
      = EventManager.RegisterRoutedEvent("SelectionCleared",
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObjectSelector));

    public event RoutedEventHandler SelectionCleared
    {
      add { AddHandler(SelectionClearedEvent, value); }
      remove { RemoveHandler(SelectionClearedEvent, value); }
    }

    public void RaiseSelectionClearedEvent()
    {
      var args = new RoutedEventArgs(SelectionClearedEvent);
      RaiseEvent(args);
    }

    /// <summary>
    /// Through EditSelectedCommand this is raised only with a non-null SelectedItem, but a direct
    /// RaiseEditObjectEvent call passes whatever is selected, including null.
    /// </summary>
    public static readonly RoutedEvent EditObjectEvent
      = EventManager.RegisterRoutedEvent("EditObject",
        RoutingStrategy.Bubble, typeof(EditObjectEventHandler), typeof(ObjectSelector));

    public event EditObjectEventHandler EditObject
    {
      add { AddHandler(EditObjectEvent, value); }
      remove { RemoveHandler(EditObjectEvent, value); }
    }

    public void RaiseEditObjectEvent()
    {
      var args = new EditObjectEventArgs(EditObjectEvent, SelectedItem);
      RaiseEvent(args);
    }
  }
}
