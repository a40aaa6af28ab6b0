/*
 * Base for plugins whose admin area is a fixed set of components chosen by the appliance's
 * permissions, and which expose no config, status or child navigation items. Loading builds the
 * list and unloading disposes it. Each step raises a change notification so that bindings on
 * AdminComponents re-read the property. Unloading walks the list built by the last load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.AdminComponents;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase;
using SELLELIN.AppliancePluginLibrary.Plugin;
using SELLELIN.AppliancePluginLibrary.Appliance;
using System.Windows;
using MvvmPearls.Utilities;
using System.Windows.Controls;
using System.ComponentModel;
using MvvmPearls.ViewModels;
using System.Diagnostics.CodeAnalysis;
using MvvmPearls.Metadata;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
    public abstract class PluginLevel4 : BasePlugin
    {
        private IEnumerable<IComponent> m_adminComponents;

        protected override void OnLoad()
        {
            base.OnLoad();
            LoadAdminComponents();
        }

        /// <summary>
        /// General info comes first and support comes last in every case. ITADMIN adds network
        /// settings, and ADMIN adds system (with backup and restore), users, clock and update, in
        /// that order, so a user with both permissions gets all seven components.
        /// </summary>
        protected void LoadAdminComponents()
        {
            List<IComponent> admin = new List<IComponent>();
            admin.Add(new GeneralInfoComponent(Appliance));
            if (Appliance.Security.Allowed(SELLELIN.valreNo.CommBase.Security.Permission.ITADMIN))
            {
                admin.Add(new AdminComponents.NetworkSettingsNamespace.NetworkSettingsComponent(Appliance));
            }

            if (Appliance.Security.Allowed(SELLELIN.valreNo.CommBase.Security.Permission.ADMIN))
            {
                admin.Add(new AdminComponents.SystemComponent.SystemComponent(Appliance) { ShowBackupRestore = true });

                admin.Add(new AdminComponents.Users.UsersComponent(Appliance));

                admin.Add(new AdminComponents.ClockSyncSettings.ClockComponent(Appliance));

                admin.Add(new AdminComponents.Update.UpdateComponent(Appliance));
            }

            admin.Add(new AdminComponents.Support.SupportComponent(Appliance));

            // The list is replaced whole rather than edited, so consumers see a new instance after
            // each load.
            m_adminComponents = admin;

            RaisePropertyChanged(_adminArgs);
        }

        protected override void OnUnload()
        {
            base.OnUnload();
            UnloadAdminComponents();
        }

        /// <summary>
        /// Only components that hand out a non-null Disposable are disposed; afterwards
        /// AdminComponents returns null until the next load.
        /// </summary>
        protected void UnloadAdminComponents()
        {
            foreach (IComponent component in m_adminComponents)
            {
                IDisposable disp = component.Disposable;
                if (disp != null)
                    disp.Dispose();
            }

            m_adminComponents = null;

            RaisePropertyChanged(_adminArgs);
        }

        public override ConfigurationMode ConfigMode
        {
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

        public override IEnumerable<Navigation.INavigationTarget> Children
        {
            get { return Enumerable.Empty<Navigation.INavigationTarget>(); }
        }
    }

}
