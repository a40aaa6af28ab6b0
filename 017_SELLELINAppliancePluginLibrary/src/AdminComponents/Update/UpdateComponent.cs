using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Plugin;
using System;
using System.Windows;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Update
{
  /// <summary>
  /// Component for updating and restoring the appliance
  /// </summary>
  public class UpdateComponent : IComponent, IDisplayItem
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="app">Appliance containing the component</param>
    public UpdateComponent(IAppliance app)
    {
      // View and view model are created once here and live as long as the component.
      m_viewModel = new UpdateViewModel(app);
      m_view = new UpdateScreen { DataContext = m_viewModel };
    }

    #region IComponent Members

    /// <summary>
    /// View for component
    /// </summary>
    public FrameworkElement View
    {
      get { return m_view; }
    }

    /// <summary>
    /// Component name
    /// </summary>
    public string Name
    {
      get { return "Update"; }
    }

    /// <summary>
    /// Component description
    /// </summary>
    public string Description
    {
      get { return "Component for updating and restoring the appliance"; }
    }

    /// <summary>
    /// Component has icon for display
    /// </summary>
    public bool HasIcon
    {
      get { return false; }
    }

    /// <summary>
    /// Component has small icon for display
    /// </summary>
    public bool HasSmallIcon
    {
      get { return false; }
    }

    /// <summary>
    /// Component small icon for display
    /// </summary>
    public object SmallIcon
    {
      get { return null; }
    }

    /// <summary>
    /// Component has large icon for display
    /// </summary>
    public bool HasLargeIcon
    {
      get { return false; }
    }

    /// <summary>
    /// Component large icon for display
    /// </summary>
    public object LargeIcon
    {
      get { return null; }
    }

    /// <summary>
    /// Component supports tracking dirty values
    /// </summary>
    public bool SupportsDirty
    {
      // Dirty tracking is off, so Dirty stays null.
      get { return false; }
    }

    /// <summary>
    /// Model tracking dirty values, null if not supported
    /// </summary>
    public MvvmPearls.Utilities.IDirty Dirty
    {
      get { return null; }
    }

    /// <summary>
    /// Component resources needing disposal, null if there are none.
    /// </summary>
    public IDisposable Disposable
    {
      // The view model is disposed by whoever unloads the component; the view itself is not
      // disposed.
      get { return m_viewModel; }
    }

    #endregion //IComponent Members

    #region Fields

    UpdateScreen      m_view;
    UpdateViewModel   m_viewModel;

    #endregion //Fields
  }
}
