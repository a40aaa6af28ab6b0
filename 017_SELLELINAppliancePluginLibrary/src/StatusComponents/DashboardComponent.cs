/*
 * Wraps the status screen as a component. The constructor builds a view model over the appliance
 * and a view bound to it, and View hands out that view. The component properties report a fixed
 * name and description, no icons and no dirty tracking. The view model is returned as Disposable,
 * so whoever disposes the component's resources disposes the view model.
 */
using System;
using System.Windows;
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Plugin;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents
{
    /// <summary>
    /// The status dashboard: the status screen over the appliance's status view model (mode,
    /// clock, uptime, memory, flash, events).
    /// </summary>
    public class DashboardComponent : IComponent, IDisplayItem
    {
        private StatusScreenViewModel m_viewModel;
        private StatusScreen m_view;

        public DashboardComponent(IAppliance app)
        {
            // Model is set before the view gets its DataContext, so the first binding already sees
            // a view model that holds the appliance.
            m_viewModel = new StatusScreenViewModel() { Model = app };
            m_view = new StatusScreen()
            {
                DataContext = m_viewModel
            };
        }

        public FrameworkElement View
        {
            get { return m_view; }
        }

        #region IComponent implementation

        public string Name
        {
            get { return "Dashboard"; }
        }

        public string Description
        {
            get { return "Appliance status"; }
        }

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

        public bool SupportsDirty
        {
            get { return false; }
        }

        public IDirty Dirty
        {
            get { return null; }
        }

        public IDisposable Disposable
        {
            get { return m_viewModel; }
        }

        #endregion
    }
}
