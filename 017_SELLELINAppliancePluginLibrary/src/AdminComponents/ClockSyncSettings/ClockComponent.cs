using System;
using SELLELIN.AppliancePluginLibrary.Plugin;
using System.Windows;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using MvvmPearls.Utilities;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings {
  /// <summary>
  /// Component implementation for clock settings
  /// </summary>
  public class ClockComponent : IComponent, IDisplayItem {

    // Reference to the ClockScreen
    private ClockScreen m_view;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="app">The appliance</param>
    public ClockComponent(IAppliance app) {
      m_view = new ClockScreen();
      // Device sync is turned off before Init; SetShowDevSync can turn it on later.
      m_view.ShowDevSync = false;
      m_view.Init(app);
    }

    /// <summary>
    /// UltraMaster does not provide this option in the UI
    /// </summary>
    /// <param name="showDevSync"></param>
    public void SetShowDevSync(bool showDevSync) {
      m_view.ShowDevSync = showDevSync;
    }

    /// <summary>
    /// The screen
    /// </summary>
    public FrameworkElement View {
      get { return m_view; }
    }

    /// <summary>
    /// Name for the component
    /// </summary>
    public string Name {
      get { return "Clock Settings"; }
    }

    /// <summary>
    /// Description
    /// </summary>
    public string Description {
      get { return "Component for setting appliance clock or syncing time with other devices"; }
    }

    /// <summary>
    /// No icon
    /// </summary>
    public bool HasIcon {
      get { return false; }
    }

    /// <summary>
    /// No small icon
    /// </summary>
    public bool HasSmallIcon {
      get { return false; }
    }

    /// <summary>
    /// No small icon
    /// </summary>
    public object SmallIcon {
      get { return null; }
    }

    /// <summary>
    /// No large icon
    /// </summary>
    public bool HasLargeIcon {
      get { return false; }
    }

    /// <summary>
    /// No large icon
    /// </summary>
    public object LargeIcon {
      get { return null; }
    }

    /// <summary>
    /// Supports dirty checking
    /// </summary>
    public bool SupportsDirty {
      get { return true; }
    }

    /// <summary>
    /// Return the dirty behavior
    /// </summary>
    public IDirty Dirty {
      // Dirty state comes from the screen itself, so unsaved clock edits can be detected when
      // navigating.
      get { return m_view.ClockDirty; }
    }

    /// <summary>
    /// Returns the view disposable in order to ensure it's disposed of when
    /// the component is removed.
    /// </summary>
    public IDisposable Disposable {
      // Giving out the screen lets the host dispose of it together with the component.
      get { return m_view; }
    }
  }
}
