/*
 * Packages the system screen as a navigable component. The constructor builds a SystemViewModel
 * for the appliance and a SystemScreen whose DataContext is that view model. The component
 * supplies the view, a fixed name and description, and the view model as its disposable. It has no
 * icons and no dirty tracking.
 */
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent {
  using System;
  using System.Windows;

  using MvvmPearls.Utilities;

  using SELLELIN.AppliancePluginLibrary.Navigation;
  using SELLELIN.AppliancePluginLibrary.Plugin;
  using SELLELIN.AppliancePluginLibrary.Appliance;

  public class SystemComponent : IComponent, IDisplayItem {
    public SystemComponent(IAppliance app) {
      m_viewModel = new SystemViewModel(app);
      m_view = new SystemScreen() { DataContext = m_viewModel };
    }

    /// <summary>
    /// Passes straight through to the view's own ShowBackupRestore and stores no value here, so
    /// whatever the view holds is what is read back.
    /// </summary>
    public Boolean ShowBackupRestore {
      get {
        return m_view.ShowBackupRestore;
      }

      set {
        m_view.ShowBackupRestore = value;
      }
    }

    public FrameworkElement View {
      get {
        return m_view;
      }
    }

    public String Name {
      get {
        return "System";
      }
    }

    public String Description {
      get {
        return "Component for backing up, restarting, and safely shutting down the appliance";
      }
    }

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

    SystemScreen m_view;
    SystemViewModel m_viewModel;
  }
}
