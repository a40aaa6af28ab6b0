/*
 * Extends BasePlugin by building a permission-filtered list of admin components during Load and
 * disposing them during Unload, while reporting remote-desktop configuration and no config, status
 * or child components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELLELIN.AppliancePluginLibrary.AdminComponents;
using SELLELIN.AppliancePluginLibrary.Navigation;
using SELLELIN.valreNo.CommBase.Security;

namespace SELLELIN.AppliancePluginLibrary.Plugin
{
	public abstract class PluginLevel2 : BasePlugin
	{
		protected override void OnLoad()
		{
			// Base widgets load first; unload keeps the same order, base first, then admin
			// components.
			base.OnLoad();
			this.LoadAdminComponents();
		}

		private IEnumerable<IComponent> m_adminComponents = null;
		protected void LoadAdminComponents()
		{
			List<IComponent> lstAdminComponents = new List<IComponent>();

			// General info is always present while the other two depend on permissions; for
			// example, when Allowed is true for ADMIN but false for ITADMIN the list holds general
			// info and clock.
			lstAdminComponents.Add(new GeneralInfoComponent(this.Appliance));

			if (this.Appliance.Security.Allowed(Permission.ITADMIN))
				lstAdminComponents.Add(new AdminComponents.NetworkSettingsNamespace.NetworkSettingsComponent(this.Appliance));

			if (this.Appliance.Security.Allowed(Permission.ADMIN))
				lstAdminComponents.Add(new AdminComponents.ClockSyncSettings.ClockComponent(this.Appliance));

			// The list reflects permissions at load time; a later change shows only after Unload
			// and Load.
			m_adminComponents = lstAdminComponents;

			this.RaisePropertyChanged(_adminArgs);
		}

		protected override void OnUnload()
		{
			base.OnUnload();
			this.UnloadAdminComponents();
		}

		protected void UnloadAdminComponents()
		{
			// Relies on the list built by LoadAdminComponents; components without a Disposable are
			// skipped.
			foreach (IComponent component in m_adminComponents)
			{
				IDisposable disposable = component.Disposable;
				if (disposable != null)
					disposable.Dispose();
			}
			m_adminComponents = null;

			this.RaisePropertyChanged(_adminArgs);
		}

		public override ConfigurationMode ConfigMode
		{
			get
			{
				return ConfigurationMode.RemoteDesktop;
			}
		}

		public override IEnumerable<IComponent> ConfigComponents
		{
			get
			{
				return Enumerable.Empty<IComponent>();
			}
		}

		public override IEnumerable<IComponent> AdminComponents
		{
			get
			{
				return m_adminComponents;
			}
		}

		public override IEnumerable<IComponent> StatusComponents
		{
			get
			{
				return Enumerable.Empty<IComponent>();
			}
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
