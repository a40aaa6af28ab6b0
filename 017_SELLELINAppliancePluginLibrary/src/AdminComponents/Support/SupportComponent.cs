/*
 * Packages the support screen as a navigable component. The constructor builds a SupportViewModel
 * for the appliance and a SupportView whose DataContext is that view model. The host reads back
 * the view, a fixed name and description, and the view model as the object to dispose. No icons or
 * dirty tracking are offered, so the icon and Dirty members return null.
 */
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.Support {
  using System;
  using System.Windows;

  using MvvmPearls.Utilities;

  using SELLELIN.AppliancePluginLibrary.Navigation;
  using SELLELIN.AppliancePluginLibrary.Plugin;
  using SELLELIN.AppliancePluginLibrary.Appliance;

  public class SupportComponent : IComponent, IDisplayItem {
    public SupportComponent(IAppliance appliance) {
      m_viewModel = new SupportViewModel(appliance);
      m_view = new SupportView() { DataContext = m_viewModel };
    }

    public FrameworkElement View {
      get {
        return m_view;
      }
    }

    public String Name {
      get {
        return "Support";
      }
    }

    public String Description {
      get {
        return "A component for aiding with technical support tasks";
      }
    }

    /// <summary>
    /// Each icon flag is false, which matches the null SmallIcon and LargeIcon values.
    /// </summary>
    public Boolean HasIcon {
      get {
        return false;
      }
    }

    public Boolean HasSmallIcon {
      get {
        return false;
      }
    }

    public Object SmallIcon {
      get {
        return null;
      }
    }

    public Boolean HasLargeIcon {
      get {
        return false;
      }
    }

    public Object LargeIcon {
      get {
        return null;
      }
    }

    public Boolean SupportsDirty {
      get {
        return false;
      }
    }

    public IDirty Dirty {
      get {
        return null;
      }
    }

    public IDisposable Disposable {
      get {
        return m_viewModel;
      }
    }

    SupportView m_view;
    SupportViewModel m_viewModel;
  }
}
