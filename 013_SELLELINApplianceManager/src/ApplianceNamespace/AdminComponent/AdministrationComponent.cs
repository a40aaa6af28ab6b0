/*
 * Wraps a plugin's administration view for the host and reports one combined dirty state for it.
 * The constructor binds a new view to the plugin and subscribes to the plugin's Loaded and
 * Unloaded events. On load the aggregator is filled from every admin component that supports dirty
 * tracking, and on unload it is cleared. Dirty always returns the same aggregator instance, so the
 * host holds one object whose contents change with the plugin's lifetime.
 */
using System;
using System.Linq;
using System.Windows;
using MvvmPearls.Utilities;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.AppliancePluginLibrary.Plugin;

namespace SELLELIN.ApplianceManager.ApplianceNamespace.AdminComponent
{
    /// <summary>
    /// Defines the administration component wrapper for use by the host.
    /// </summary>
    public class AdministrationComponent : IComponent, IDisplayItem
    {
        private AdminComponentView m_view;
        /// <summary>
        /// Created once and never reassigned, so the object handed out through Dirty stays the same
        /// across load and unload cycles.
        /// </summary>
        private DirtyAggregator m_aggregator = new DirtyAggregator();

        public AdministrationComponent(IPlugin1 plugin)
        {
            m_view = new AdminComponentView();
            m_view.DataContext = plugin;
            plugin.Loaded += this.OnPluginLoaded;
            plugin.Unloaded += this.OnPluginUnloaded;

            // Covers a plugin that finished loading before the subscription above; without it,
            // such a plugin would report no dirty sources until it loaded again.
            if (plugin.IsLoaded)
                this.InitDirtyAggregator(plugin);
        }

        public void OnPluginLoaded(object sender, EventArgs e)
        {
            InitDirtyAggregator(sender as IPlugin1);
        }

        public void InitDirtyAggregator(IPlugin1 plugin)
        {
            // Only components whose SupportsDirty is true are included, so Dirty is never read
            // from a component that does not track changes.
            var dirties =
                from component in plugin.AdminComponents
                where component.SupportsDirty
                select component.Dirty;
            m_aggregator.Set(dirties);
        }

        public void OnPluginUnloaded(object sender, EventArgs e)
        {
            // Clearing instead of replacing keeps the shared aggregator valid for anyone already
            // holding it.
            m_aggregator.Clear();
        }

        #region IComponent implementation
        public FrameworkElement View
        {
            get { return m_view; }
        }

        public string Name
        {
            get { return "Administration"; }
        }

        public string Description
        {
            get { return "Component for configuring platform level settings on the appliance"; }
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

        /// <summary>
        /// Always true, matching Dirty, which always returns the aggregator.
        /// </summary>
        public bool SupportsDirty
        {
            get { return true; }
        }

        public IDirty Dirty
        {
            get { return m_aggregator; }
        }

        public IDisposable Disposable
        {
            get { return null; }
        }
        #endregion
    }
}
