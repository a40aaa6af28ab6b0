/*
 * Wraps the log settings screen as a pluggable component. The constructor builds one combined view
 * model from the appliance and binds it as the screen's DataContext, and the component then
 * exposes that screen as its View. The same view model object is returned as both the dirty
 * tracker and the disposable, so a host that checks for unsaved changes and a host that releases
 * the component act on one instance. The component has no small or large icon.
 */
using System;
using System.Windows;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.Tools;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.Tools.Tasking;
using MvvmPearls.Utilities;
using MvvmPearls.Commands;
using MvvmPearls.ViewModels;
using SELLELIN.Tools.Services;
using MvvmPearls.Metadata;

namespace SELLELIN.AppliancePluginLibrary.AdminComponents.LogSettings
{
    using MvvmPearls.Threading;
    using SELLELIN.Tools.ValidationRules;
    using SELLELIN.valreNo.CommBase;
    public class LogSettingsComponent : IComponent, IDisplayItem
    {
        private LogSettingsScreen m_view;

        private CombinedLogSettingsViewModel m_viewModel;


        public LogSettingsComponent(IAppliance app)
        {
            // The view model is built first so the screen has its DataContext from the moment it
            // is created.
            m_viewModel = new CombinedLogSettingsViewModel(app);
            m_view = new LogSettingsScreen() { DataContext = m_viewModel };
        }

        #region Properties
        public FrameworkElement View
        {
            get { return m_view; }
        }

        public string Name
        {
            get { return "Log Settings"; }
        }

        public string Description
        {
            get { return "Component for configuring logging settings and log level detail"; }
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
            get { return true; }
        }

        public MvvmPearls.Utilities.IDirty Dirty
        {
            // Disposable below returns this same instance, so dirty tracking and cleanup share one
            // object.
            get { return m_viewModel; }
        }

        public IDisposable Disposable
        {
            get { return m_viewModel; }
        }
        #endregion
    }


}
