/*
 * An observable collection that hands every item change to Execute.OnUIThread and lets callers
 * switch off its change and property notifications with IsNotifying. AddRange and RemoveRange turn
 * notifications off while they change items. They then call Refresh, which raises one Reset and a
 * property change with an empty name, so bound controls reload once instead of once per item. The
 * RaisePropertyChanged overloads and Refresh share the same rule: they run at once when
 * immediately is true, and otherwise go through Execute.OnUIThread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;

using MvvmPearls.Threading;

using SELLELIN.Tools;

namespace MvvmPearls.Utilities {

  /// <summary>
  /// Implementation of System.Collections.ObjectModel.ObserableCollection(of T) that provides WPF (ItemsControl) compatibility.
  /// </summary>
  /// <typeparam name="T">Type T.</typeparam>
  [Serializable()]
  public class BindableCollection<T> : ObservableCollection<T>, SELLELIN.Tools.IExpandedPropertyNotification {

#region Constructor(s)

    public BindableCollection() {
      IsNotifying = true;
    }


    public BindableCollection(IEnumerable<T> collection) {
      IsNotifying = true;

      // Filling through AddRange means a collection built from a sequence ends with one Reset
      // rather than one add event per item.
      AddRange(collection);
    }

#endregion

#region Public Properties

    /// <summary>
    /// Gets and sets if the ObservableCollectionEx should notify UI of changes.
    /// </summary>
    /// <value><c>true</c> if is notifying; otherwise, <c>false</c>.</value>
    public bool IsNotifying {
      get;
      set;
    }

#endregion

#region Public Methods

    public void RaisePropertyChanged(string propertyName) {
      RaisePropertyChanged(propertyName, false);
    }

    public void RaisePropertyChanged(string propertyName, bool immediately) {
      RaisePropertyChanged(new PropertyChangedEventArgs(propertyName), immediately);
    }

    public void RaisePropertyChanged(PropertyChangedEventArgs args) {
      RaisePropertyChanged(args, false);
    }

    /// <summary>
    /// Does nothing while IsNotifying is false. Otherwise it raises the event at once when
    /// immediately is true, or hands the raise to Execute.OnUIThread.
    /// </summary>
    public void RaisePropertyChanged(PropertyChangedEventArgs args, bool immediately) {
      if (IsNotifying) {
        if (immediately) {
          RaisePropertyChangedEventImmediately(args);
        }
        else {
          Execute.OnUIThread(() => {
            RaisePropertyChangedEventImmediately(args);
          });
        }
      }
    }

    public void Refresh(bool refreshAllProperties = false) {
      Refresh(false, refreshAllProperties);
    }

    /// <summary>
    /// Raises a Reset collection change and an empty-name property change. With
    /// refreshAllProperties it also raises one change per public instance or static property found
    /// by reflection, each one following the same immediately flag.
    /// </summary>
    public void Refresh(bool immediately, bool refreshAllProperties = false) {
      Action refresh = delegate() {
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        // In data binding, an empty property name means all properties have changed.
        OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));

        if (refreshAllProperties) {
          PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);

          properties.ForEach(prop => {
            RaisePropertyChanged(new PropertyChangedEventArgs(prop.Name), immediately);
          });
        }
      };

      if (immediately) {
        refresh();
      }
      else {
        Execute.OnUIThread(refresh);
      }
    }

#endregion

#region Protected Methods

    /// <summary>
    /// Each mutating override sends its base call through Execute.OnUIThread, and the private Base
    /// helpers forward to the ObservableCollection implementation.
    /// </summary>
    protected override void InsertItem(int index, T item) {
      Execute.OnUIThread(() => {
        InsertItemBase(index, item);
      });
    }

    private void InsertItemBase(int index, T item) {
      base.InsertItem(index, item);
    }

    protected override void SetItem(int index, T item) {
      Execute.OnUIThread(() => {
        SetItemBase(index, item);
      });
    }

    private void SetItemBase(int index, T item) {
      base.SetItem(index, item);
    }

    protected override void RemoveItem(int index) {
      Execute.OnUIThread(() => {
        RemoveItemBase(index);
      });
    }

    private void RemoveItemBase(int index) {
      base.RemoveItem(index);
    }

    protected override void ClearItems() {
      Execute.OnUIThread(ClearItemsBase);
    }

    private void ClearItemsBase() {
      base.ClearItems();
    }

    /// <summary>
    /// Both notification overrides check IsNotifying, so while it is false nothing is raised. This
    /// includes the Count and indexer changes that the base class raises.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
      if (IsNotifying) {
        base.OnCollectionChanged(e);
      }
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
      if (IsNotifying) {
        base.OnPropertyChanged(e);
      }
    }

    private void RaisePropertyChangedEventImmediately(PropertyChangedEventArgs e) {
      OnPropertyChanged(e);
    }

#endregion

#region Event Methods

    public void AddRange(IEnumerable<T> items) {
      // Notifications stay off through the loop, so no Add raises an event. If adding an item
      // throws, IsNotifying stays false.
      IsNotifying = false;
      items.ForEach(base.Add);
      IsNotifying = true;
      // This binds to the single-argument overload, so the refresh is scheduled through
      // Execute.OnUIThread and no per-property changes are raised.
      Refresh(false);
    }

    public void RemoveRange(IEnumerable<T> items) {
      IsNotifying = false;
      // Remove takes out only the first equal element for each item, and items that are not
      // present are ignored.
      items.ForEach(x => base.Remove(x));
      IsNotifying = true;
      Refresh(false);
    }

#endregion

  }

}
