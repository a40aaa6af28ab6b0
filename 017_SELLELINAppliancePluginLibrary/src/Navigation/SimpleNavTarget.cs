using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.AppliancePluginLibrary.Appliance;
using MvvmPearls.ViewModels;
using MvvmPearls.Commands;

namespace SELLELIN.AppliancePluginLibrary.Navigation {
  /// <summary>
  /// Navigation target with a typed data model that simplifies common operations like having a data model -
  /// but makes the assumption of certain behaviors, like the title and app command exit having the same values
  /// </summary>
  /// <typeparam name="T">Data model for the screen</typeparam>
  public abstract class SimpleNavTarget<T> : INavigationTarget, IModelWrapper<T> {

    // Display settings management
    public abstract string Title { get; }
    public abstract string Name { get; }
    public virtual string Detail { get { return ""; } }
    public abstract object AppIcon { get; }
    public virtual IEnumerable<IEnumerable<IActionSetItem>> AppCommands {
      get {
        // By default the only command group is the shared Exit command.
        return new IEnumerable<IActionSetItem>[] { ExitCommands };
      }
    }
    public virtual IEnumerable<Control> Widgets {
      get { return Enumerable.Empty<Control>(); }
    }

    // Refresh
    public event EventHandler Refresh;

    // Navigation target management
    public SimpleNavTarget(INavigationTarget parent = null) {
      Parent = parent;
    }

    public SimpleNavTarget(T data) {
      DataModel = data;
    }

    public SimpleNavTarget(INavigationTarget parent, T data) {
      Parent = parent;
      DataModel = data;
    }

    public void Dispose() {
      // The subclass cleans up first, then each child target is disposed; a null Children is
      // skipped.
      OnDispose();
      if (Children != null) {
        foreach (var child in Children)
          child.Dispose();
      }
    }

    public virtual void OnDispose() {
    }

    public INavigationTarget Parent { get; set; }
    public IEnumerable<INavigationTarget> Children { get; set; }
    public void ChildrenChanged() {
    }
    public virtual bool RequestNavigateAway() {
      return true;
    }
    public virtual void NavigateAway() {
    }
    public virtual bool RequestNavigateOut() {
      return true;
    }
    public virtual void NavigateOut() {
    }
    public virtual bool CanNavigateIn() {
      return true;
    }
    public virtual void NavigateIn() {
    }
    public virtual bool CanNavigateTo() {
      return true;
    }
    public virtual void NavigateTo() {
    }

    // Get or set the view for this target
    public FrameworkElement View {
      get { return m_view; }
      protected set {
        // Setting the same view again does nothing, so its DataContext is left alone.
        if (m_view == value)
          return;

        // Clears the old view's DataContext so it no longer stays bound to this model.
        if (m_view != null)
          m_view.DataContext = null;
        
        m_view = value;

        if (m_view != null)
          m_view.DataContext = DataModel;
      }
    }

    // The typed model
    public T DataModel {
      get { return m_data; }
      protected set {
        m_data = value;
        // Keeps an attached view bound to the model whenever the model is replaced.
        if (m_view != null)
          m_view.DataContext = m_data;
      }
    }
    T IModelWrapper<T>.Model {
      get { return DataModel; }
      set { DataModel = value; }
    }

    // Exit button management
    public ICommand ExitCommand {
      get {
        // Created once on first use, so every screen item shares the same command.
        if (m_exitCmd == null)
          m_exitCmd = new DelegateCommand(() => ServicesContainer.Main.Exit(), true);
        return m_exitCmd;
      }
    }
    protected IActionSetItem UIExitCommand {
      get {
        if (m_uiExitCmd == null)
          m_uiExitCmd = new ActionSetItem() {
            Name = "Exit",
            Description = "Close the appliance manager",
            SmallIcon = Assets.Icons.Exit,
            Command = ExitCommand,
          };
        return m_uiExitCmd;
      }
    }
    protected IEnumerable<IActionSetItem> ExitCommands {
      get {
        return new IActionSetItem[] { UIExitCommand };
      }
    }

    // IDisplayItem settings
    public virtual bool HasIcon { get { return false; } }
    /// <summary>
    /// Subclasses only need to override SmallIcon or LargeIcon; the Has flags follow from whether
    /// it is null.
    /// </summary>
    public virtual bool HasSmallIcon { get { return SmallIcon != null; } }
    public virtual object SmallIcon { get { return null; } }
    public virtual bool HasLargeIcon { get { return LargeIcon != null; } }
    public virtual object LargeIcon { get { return null; } }
    public virtual string Description { get { return null; } }

    // View bound to the data model
    private FrameworkElement m_view;

    // DataContext to be bound for the view
    private T m_data;

    // Command that exits the application
    private DelegateCommand m_exitCmd;

    // Location of the UI commands associated with this screen
    private IActionSetItem m_uiExitCmd;
  }

  /// <summary>
  /// Navigation event args
  /// </summary>
  public class NavigationEventArgs : EventArgs {
    public INavigationTarget Target { get; private set; }
    public NavigationEventArgs(INavigationTarget target) {
      Target = target;
    }
  }
}
