/*
 * Wraps the appliance's licensing info in a LicensingViewModel and shows it through a
 * LicenseScreen view. The component exposes both through the IComponent and IDisplayItem members
 * that a host uses to list, display and tear down components. The constructor builds everything at
 * once, so View is ready as soon as the object exists. Name and Description are fixed text, no
 * icons are offered, and dirty tracking is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.AppliancePluginLibrary.Overlays;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing
{
  public class LicensingComponent : IComponent, IDisplayItem
  {
    private LicenseScreen m_view;
    LicensingViewModel m_viewModel;

    public LicensingComponent(IAppliance appliance)
    {
      m_viewModel = new LicensingViewModel(appliance);
      m_viewModel.Model = appliance.Licensing.Info;

      m_view = new LicenseScreen()
      {
        DataContext = m_viewModel,
      };
    }

    public FrameworkElement View
    {
      get { return m_view; }
    }

    public string Name
    {
      get { return "Licensing"; }
    }

    public string Description
    {
      get { return "Component for viewing and updating the licensing on the appliance"; }
    }

    #region IDisplayItem Members

    public bool HasIcon
    {
      get { return false; }
    }

    public bool HasSmallIcon
    {
      get { return false; }
    }

    public object SmallIcon
    {
      get { return null; }
    }

    public bool HasLargeIcon
    {
      get { return false; }
    }

    public object LargeIcon
    {
      get { return null; }
    }

    #endregion

    #region IComponent Members

    public bool SupportsDirty
    {
      get { return false; }
    }

    public MvvmPearls.Utilities.IDirty Dirty
    {
      get { return null; }
    }

    /// <summary>
    /// Handing out the view model here means whoever disposes this component's Disposable disposes
    /// the view model, while the view itself is left alone.
    /// </summary>
    public IDisposable Disposable
    {
      get { return m_viewModel; }
    }

    #endregion
  }
}
