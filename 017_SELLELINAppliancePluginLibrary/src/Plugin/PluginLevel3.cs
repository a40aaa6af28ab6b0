/*
 * Abstract plugin base for remote desktop configuration that offers only admin components, with no
 * config, status or child navigation entries. The admin list is built on load according to the
 * appliance's security permissions and is disposed on unload.
 */
using SELLELIN.AppliancePluginLibrary.Navigation;


namespace SELLELIN.AppliancePluginLibrary.Plugin {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SELLELIN.AppliancePluginLibrary.AdminComponents;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace;
    using SELLELIN.Tools;
    using SELLELIN.valreNo.CommBase;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.SystemComponent;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.Users;
    using SELLELIN.AppliancePluginLibrary.AdminComponents.ClockSyncSettings;

    /// <summary>
    /// Plugin level providing a remote desktop style configuration with
    /// general info, Clock synch, Network settings, and Users administration.
    /// </summary>
    public abstract class PluginLevel3 : BasePlugin
    {
  
        /// <summary>
        /// Null before OnLoad runs and after unload. AdminComponents returns this field as it is.
        /// </summary>
        private IEnumerable<IComponent> m_adminComponents;

        protected override void OnLoad()
        {
            base.OnLoad();

            LoadAdminComponents();
        }

        /// <summary>
        /// General info is always added. ITADMIN adds network settings. ADMIN adds system (with
        /// backup and restore hidden), users and clock components. The two checks are independent,
        /// so a user holding both permissions gets all five components, and a user holding neither
        /// gets one.
        /// </summary>
        protected void LoadAdminComponents()
        {
            List<IComponent> adminComponents = new List<IComponent>();

            // Admin Components
            // Components that can be configured
            adminComponents.Add(new GeneralInfoComponent(Appliance));

            if (Appliance.Security.Allowed(SELLELIN.valreNo.CommBase.Security.Permission.ITADMIN))
            {
                adminComponents.Add(new NetworkSettingsComponent(Appliance));
            }

            if (Appliance.Security.Allowed(SELLELIN.valreNo.CommBase.Security.Permission.ADMIN))
            {
                adminComponents.Add(new SystemComponent(Appliance) { ShowBackupRestore = false });
                adminComponents.Add(new UsersComponent(Appliance));
                // Clock Synchronization admin level
                
                adminComponents.Add(new ClockComponent(Appliance));
            }

            m_adminComponents = adminComponents;

            // Raises change notification so listeners read the new list.
            RaisePropertyChanged(_adminArgs);
        }

        protected override void OnUnload()
        {
            base.OnUnload();

            UnloadAdminComponents();
        }

        /// <summary>
        /// Requires that LoadAdminComponents has run, since the field is enumerated without a null
        /// check. Each component's Disposable is disposed only when it is not null.
        /// </summary>
        protected void UnloadAdminComponents()
        {
            foreach (IComponent item in this.m_adminComponents)
            {
                IDisposable disposable = item.Disposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            // The field is cleared and change notification is raised so that listeners stop
            // showing components that have been disposed.
            m_adminComponents = null;
            RaisePropertyChanged(_adminArgs);
        }

        public override ConfigurationMode ConfigMode
        {
            // Together with the empty collections below, this makes the admin list the only
            // content the plugin exposes.
            get { return ConfigurationMode.RemoteDesktop; }
        }

        public override IEnumerable<IComponent> ConfigComponents
        {
            get { return Enumerable.Empty<IComponent>(); }
        }

        public override IEnumerable<IComponent> AdminComponents
        {
            get { return m_adminComponents; }
        }

        public override IEnumerable<IComponent> StatusComponents
        {
            get { return Enumerable.Empty<IComponent>(); }
        }

        public override IEnumerable<INavigationTarget> Children
        {
            get 
            {
                return Enumerable.Empty<INavigationTarget>();
            }
        }             
    }
}
