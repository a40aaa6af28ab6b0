using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections;
using System.Threading;

namespace MvvmPearls.Controls {

  /// <summary>
  /// Child elements declared in XAML go into Views, not into Content.
  /// </summary>
  [ContentProperty("Views")]
  public class ViewSwitchControl : ContentControl {

    public ViewSwitchControl() {
      Views = new ObservableCollection<UIElement>();
      // Every change to Views updates the logical tree and re-evaluates which view is shown.
      Views.CollectionChanged += new NotifyCollectionChangedEventHandler(Views_CollectionChanged);
    }

    #region Logical Child Management

    /// <summary>
    /// Provide logical-tree support
    /// </summary>
    protected override IEnumerator LogicalChildren {
      // All views are logical children, not only the one being displayed.
      get {
        // the items in the Views collection
        foreach (UIElement elem in Views) {
          yield return elem;
        }
      }
    }

    /// <summary>
    /// Whenever we modify Children, this gets called for incremental
    /// changes so that we can modiy the logical-tree structure.
    /// </summary>
    private void Views_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      // if an item is removed, remove it from the logical-tree
      if (null != e.OldItems) {
        foreach (UIElement item in e.OldItems) {
          RemoveLogicalChild(item);
        }
      }

      // if an item is added, add it to the logical-tree
      if (null != e.NewItems) {
        foreach (UIElement item in e.NewItems) {
          AddLogicalChild(item);
        }
      }

      // -1 means initialize to first view
      if (CurrentView < 0) {
        UpdateView();
      }
      else {
        CoerceValue(CurrentViewProperty);
        Select(CurrentView);
      }
    }

    #endregion

    #region Views

    public ObservableCollection<UIElement> Views {
      get;
      private set;
    }

    #endregion

    #region CurrentView

    /// <summary>
    /// The property is read-only from outside. Only UpdateView sets it, and it starts at -1.
    /// </summary>
    protected static readonly DependencyPropertyKey CurrentViewPropertyKey =
        DependencyProperty.RegisterReadOnly(
          "CurrentView",
          typeof(int),
          typeof(ViewSwitchControl),
          new UIPropertyMetadata(-1, OnCurrentViewChanged, OnCoerceCurrentView));

    // public CurrentView property
    public static readonly DependencyProperty CurrentViewProperty =
        CurrentViewPropertyKey.DependencyProperty;

    public int CurrentView {
      get { return (int)GetValue(CurrentViewProperty); }
      private set { SetValue(CurrentViewPropertyKey, value); }
    }

    private static void OnCurrentViewChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
      ViewSwitchControl view = depObj as ViewSwitchControl;
      view.Select(view.CurrentView);
    }

    public static object OnCoerceCurrentView(DependencyObject d, object baseValue) {
      ViewSwitchControl view = d as ViewSwitchControl;
      int value = (int)baseValue;
      // for the -1 case, the coerce and changed callbacks are triggered before Views exist
      // coerce both cases to -1
      if (value < -1 || value >= view.Views.Count) {
        return -1; // set an invalid index to display 'nothing'
      }
      else {
        return value;
      }
    }

    #endregion

    #region Trigger

    public static readonly DependencyProperty TriggerProperty =
        DependencyProperty.Register(
          "Trigger",
          typeof(object),
          typeof(ViewSwitchControl),
          new UIPropertyMetadata(null, OnTriggerChanged));

    public object Trigger {
      get { return GetValue(TriggerProperty); }
      set { SetValue(TriggerProperty, value); }
    }

    private static void OnTriggerChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
      ViewSwitchControl view = depObj as ViewSwitchControl;
      view.UpdateView();
    }

    #endregion

    #region Parameter

    public static readonly DependencyProperty ParameterProperty =
        DependencyProperty.Register(
          "Parameter",
          typeof(object),
          typeof(ViewSwitchControl),
          new UIPropertyMetadata(null, OnParameterChanged));

    public object Parameter {
      get { return GetValue(ParameterProperty); }
      set { SetValue(ParameterProperty, value); }
    }

    private static void OnParameterChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
      ViewSwitchControl view = depObj as ViewSwitchControl;
      view.UpdateView();
    }

    #endregion

    #region Selector

    public static readonly DependencyProperty SelectorProperty =
        DependencyProperty.Register(
          "Selector",
          typeof(IViewSelector),
          typeof(ViewSwitchControl),
          new UIPropertyMetadata(new ViewSelectors.BooleanSelector(), OnSelectorChanged));

    public IViewSelector Selector {
      get { return (IViewSelector)GetValue(SelectorProperty); }
      set { SetValue(SelectorProperty, value); }
    }

    private static void OnSelectorChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e) {
      ViewSwitchControl view = depObj as ViewSwitchControl;
      view.UpdateView();
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Sets the current view index using the selector's SelectView method
    /// </summary>
    private void UpdateView() {
      if (Selector == null) {
        // A null selector always picks the first view. With no views, that index is coerced to -1.
        CurrentView = 0;
      }
      else {
        // The selector receives the current thread's UI culture, not the culture of any binding.
        CurrentView = Selector.SelectView(Trigger, Parameter, Thread.CurrentThread.CurrentUICulture);
      }
    }

    /// <summary>
    /// Changes the Content to either the view specified by index
    /// or null if index is -1
    /// </summary>
    /// <param name="index"></param>
    private void Select(int index) {
      if (index >= 0) {
        Content = Views[index];
      }
      else {
        Content = null;
      }
    }

    #endregion

  }
}
