/*
 * Supplies the network-settings screen as an admin component. The constructor creates a
 * NetworkScreen and calls its Init with the appliance, so the screen handles its own setup and no
 * view model is kept here. The other members answer the IComponent and IDisplayItem questions with
 * fixed values: a name and a description, no icons and no dirty tracking.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Windows;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;

using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Security;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary;
using MvvmPearls.Utilities;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace
{
  public class NetworkSettingsComponent : IComponent, IDisplayItem
  {
    private NetworkScreen m_view;

    public NetworkSettingsComponent(Appliance.IAppliance app)
    {
      m_view = new NetworkScreen();
      // Init is the only place this component hands the appliance to the screen.
      m_view.Init(app);
    }

    public FrameworkElement View
    {
      get { return m_view; }
    }

    public string Name
    {
      get { return "Network Settings"; }
    }

    public string Description
    {
      get { return "Component for configuring the network settings on the appliance"; }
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

    public IDirty Dirty
    {
      get { return null; }
    }

    /// <summary>
    /// Returns null, so a host that disposes components, such as
    /// PluginLevel4.UnloadAdminComponents, skips this one.
    /// </summary>
    public IDisposable Disposable
    {
      get { return null; }
    }

    #endregion
  }
}
